// Stands in for the Smash hashing library's 64-bit xxHash, handing on to the K4os.Hash.xxHash package.
using System.Text;
using K4os.Hash.xxHash;

namespace Smash
{
    /// <summary>
    /// 64-bit xxHash of written text, handed on to K4os.Hash.xxHash. Text is hashed as its UTF-8 bytes.
    /// </summary>
    public sealed class xxHash
    {
        private readonly XXH64 _state;

        private xxHash(ulong seed)
        {
            _state = new XXH64(seed);
        }

        public static xxHash Create64(ulong seed) => new xxHash(seed);

        public void Write(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            _state.Update(bytes, 0, bytes.Length);
        }

        public ulong Compute() => _state.Digest();
    }
}
