// Stand-in for the compiler's 128-bit hash, built from two seeded xxHash64 streams (K4os.Hash.xxHash).
using System.Text;
using K4os.Hash.xxHash;

namespace Burst.Compiler.IL.Helpers
{
    /// <summary>
    /// The same UTF-8 bytes go to two differently seeded xxHash64 streams; ToString gives 32 hex
    /// digits, high half first.
    /// </summary>
    public readonly struct Hash128
    {
        public Hash128(ulong high, ulong low)
        {
            High = high;
            Low = low;
        }

        public ulong High { get; }
        public ulong Low { get; }

        public override string ToString() => High.ToString("X16") + Low.ToString("X16");
    }

    public sealed class Hash128Builder
    {
        readonly XXH64 _high = new XXH64(0x9E3779B97F4A7C15);
        readonly XXH64 _low = new XXH64(0);

        public void Write(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            _high.Update(bytes, 0, bytes.Length);
            _low.Update(bytes, 0, bytes.Length);
        }

        public Hash128 Build() => new Hash128(_high.Digest(), _low.Digest());
    }
}
