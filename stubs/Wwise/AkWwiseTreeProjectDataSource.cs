// Stand-in for the audio middleware's picker tree source read from the project files on disk.
public class AkWwiseTreeProjectDataSource : AkWwiseTreeDataSource
{
}
