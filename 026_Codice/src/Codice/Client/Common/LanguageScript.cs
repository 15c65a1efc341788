/*
 * Two script languages a caller can choose between.
 */
namespace Codice.Client.Common
{
    enum LanguageScript
    {
        JavaScript,
        VisualBasicScript
    }
}
