// Stand-in for the compilation pipeline's in-memory binary and symbols of an assembly (Unity.CompilationPipeline.Common).
namespace Unity.CompilationPipeline.Common.ILPostProcessing
{
    public class InMemoryAssembly
    {
        public InMemoryAssembly(byte[] peData, byte[] pdbData)
        {
            PeData = peData;
            PdbData = pdbData;
        }

        public byte[] PeData { get; }
        public byte[] PdbData { get; }
    }
}
