// Stand-in for SmartLocalization (namespace SmartLocalization): the culture of a language.
namespace SmartLocalization
{
    public class SmartCultureInfo
    {
        public string languageCode;
        public string englishName;

        public SmartCultureInfo(string languageCode, string englishName)
        {
            this.languageCode = languageCode;
            this.englishName = englishName;
        }
    }
}
