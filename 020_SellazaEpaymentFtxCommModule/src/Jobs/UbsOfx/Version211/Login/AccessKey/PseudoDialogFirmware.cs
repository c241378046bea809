/*
 * Finds the firmware location in the dialog markup, replacing the base target lookup. It scans
 * GuiElem tags in order and returns the value attribute of the first tag whose name is exactly
 * "firmware". It returns an empty string when the markup is empty or no tag matches.
 */
using System.Text.RegularExpressions;


namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.Login.AccessKey
{
    public class PseudoDialogFirmware : PseudoDialogBase
    {
        public PseudoDialogFirmware(string content)
            : base(content)
        {
        }

        public override string GetTarget()
        {
            if (string.IsNullOrEmpty(GuiXml))
            {
                return string.Empty;
            }

            const string regularExpression1 = @"<GuiElem[\S\s]*?\>";
            Regex regEx1 = new Regex(regularExpression1, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

            var targetUrl = string.Empty;
            MatchCollection nodes = regEx1.Matches(GuiXml);
            foreach (Match match in nodes)
            {
                if (match.Success)
                {
                    string guiElemAttributeValue = GetAttributeValue(match.Value, "name");
                    if (guiElemAttributeValue != "firmware")
                    {
                        continue;
                    }

                    targetUrl = GetAttributeValue(match.Value, "value");
                    // Stopping at the first match means a later "firmware" tag is ignored.
                    break;
                }
            }

            return targetUrl;
        }
    }
}
