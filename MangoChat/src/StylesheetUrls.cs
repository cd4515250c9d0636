namespace MangoChat
{
    /// <summary>
    /// Contains a list of URLs available to the user when customizing
    /// the CSS stylesheets used by MangoChat
    /// </summary>
    public class StylesheetUrls
    {
        /// <summary>
        /// URL to flashblock.css internal stylesheet
        /// </summary>
        public string FlashblockStylesheetUrl { get; set; }

        /// <summary>
        /// URL to main.css internal stylesheet
        /// </summary>
        public string LayoutStylesheetUrl { get; set; }

        /// <summary>
        /// URL to jquery-ui.css internal stylesheet
        /// </summary>
        public string ThemeStylesheetUrl { get; set; }

        /// <summary>
        /// URL to hideavatars.css internal stylesheet
        /// </summary>
        public string HideAvatarsStylesheetUrl { get; set; }

        /// <summary>
        /// URL to leftalign.css internal stylesheet
        /// </summary>
        public string LeftAlignStylesheetUrl { get; set; }

        /// <summary>
        /// URL to rtl.css internal stylesheet
        /// </summary>
        public string RTLStylesheetUrl { get; set; }

        /// <summary>
        /// Every link passes t=1, which the resource handler maps to text/css; without it the
        /// stylesheet would go out as image/png. Replacing the embedded jQuery UI file under a new
        /// name also means updating the name in ThemeStylesheetUrl.
        /// </summary>
        public StylesheetUrls()
        {
            LayoutStylesheetUrl = "res.axd?r=MangoChat.Resources.Style.main.css&t=1";
            ThemeStylesheetUrl = "res.axd?r=MangoChat.Resources.Style.jquery-ui-1.8.17.custom.css&t=1";
            FlashblockStylesheetUrl = "res.axd?r=MangoChat.Resources.Style.flashblock.css&t=1";
            HideAvatarsStylesheetUrl = "res.axd?r=MangoChat.Resources.Style.hideavatars.css&t=1";
            LeftAlignStylesheetUrl = "res.axd?r=MangoChat.Resources.Style.leftalign.css&t=1";
            RTLStylesheetUrl = "res.axd?r=MangoChat.Resources.Style.rtl.css&t=1";
        }

    }
}
