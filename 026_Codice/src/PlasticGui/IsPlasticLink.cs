namespace PlasticGui
{
    public static class IsPlasticLink
    {
        public const string PLASTIC_PREFIX = "plastic://";

        public static bool Check(string command)
        {
            if (command == null)
                return false;

            return command.StartsWith(PLASTIC_PREFIX);
        }
    }
}
