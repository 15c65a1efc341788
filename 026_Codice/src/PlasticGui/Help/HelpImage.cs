
/*
 * Identifies the images that help content can show, with None first and therefore equal to 0.
 */
namespace PlasticGui.Help
{
    public enum HelpImage
    {
        None,
        GenericBuho,
        FindBuho,
        TipBuho,
        FrustrationDetectionBuho,
        ExpertBuho,
        QuestionBuho,
        BadPerformanceBuho,
        PerformanceBuho,
        YodaBuho,
        PsstBuho,
        ColorBuho,
        RepoBuho,
        WorkspaceBuho,
        CloudBuho,
        EasyBuho,
        WelcomeToTheJungleBuho,
        SteveJobsBuho,
        UnitySignUpBuho
    }
}
