/*
 * Pairs a culture with a display name, using the culture's DisplayName when no name is given.
 */
using System.Globalization;

namespace PowerPointConverter4Quamefen.Model
{
    public class PresentationLanguage
    {
        public CultureInfo Value { get; }
        public string Name { get; }

        public PresentationLanguage(CultureInfo cultureInfo, string name)
        {
            this.Value = cultureInfo;
            this.Name = name ?? cultureInfo.DisplayName;
        }
    }
}
