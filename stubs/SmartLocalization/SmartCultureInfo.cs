// Stand-in for SmartLocalization's SmartCultureInfo (the localization package is not rebuilt here).
namespace SmartLocalization
{
    /// <summary>
    /// Only languageCode is here; SmartLocalization's class also has English and native names and a
    /// right-to-left flag.
    /// </summary>
    public class SmartCultureInfo
    {
        public string languageCode;
    }
}
