// Stand-in for the audio middleware's picker tree source read from its authoring application.
public class AkWwiseTreeWAAPIDataSource : AkWwiseTreeDataSource
{
}
