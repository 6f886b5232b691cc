// Stand-in for the EasyStorage library (not served by any registry): its settings and the
// languages its device prompts can be shown in.
namespace EasyStorage
{
    public enum Language
    {
        English = 5
    }

    /// <summary>
    /// Settings shared by every save device.
    /// </summary>
    public static class EasyStorageSettings
    {
        /// <summary>
        /// Names the languages the game's prompts are given in. The stand-in shows no prompt (the
        /// device is chosen without asking), so the choice changes nothing here.
        /// </summary>
        public static void SetSupportedLanguages(params Language[] languages)
        {
        }
    }
}
