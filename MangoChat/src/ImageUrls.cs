using System.Web;

namespace MangoChat
{
    /// <summary>
    /// Contains a list of URLs available to the user when customizing
    /// images used by MangoChat
    /// </summary>
    public class ImageUrls
    {
        /// <summary>
        /// Internal URL the noPhoto.jpg which MangoChat users without an Imageurl use
        /// </summary>
        public string NoPhotoUrl { get; set; }

        /// <summary>
        /// Internal URL used when displaying status-online.png
        /// </summary>
        public string AvailableIconUrl { get; set; }

        /// <summary>
        /// Internal URL used when displaying status-busy.png
        /// </summary>
        public string BusyIconUrl { get; set; }

        /// <summary>
        /// Internal URL used when displaying status-offline.png
        /// </summary>
        public string OfflineIconUrl { get; set; }

        /// <summary>
        /// Internal URL used when displaying pbmc.png
        /// </summary>
        public string PoweredByMangoChatImageUrl { get; set; }

        /// <summary>
        /// Internal URL used when displaying bigsmile.png emote
        /// </summary>
        public string BigSmileEmoteUrl { get; set; }

        /// <summary>
        /// Internal URL used when displaying bored.png emote
        /// </summary>
        public string BoredEmoteUrl { get; set; }

        /// <summary>
        /// Internal URL used when displaying confused.png emote
        /// </summary>
        public string ConfusedEmoteUrl { get; set; }

        /// <summary>
        /// Internal URL used when displaying frown.png emote
        /// </summary>
        public string FrownEmoteUrl { get; set; }

        /// <summary>
        /// Internal URL used when displaying love.png emote
        /// </summary>
        public string LoveEmoteUrl { get; set; }

        /// <summary>
        /// Internal URL used when displaying shock.png emote
        /// </summary>
        public string ShockEmoteUrl { get; set; }

        /// <summary>
        /// Internal URL used when displaying smile.png emote
        /// </summary>
        public string SmileEmoteUrl { get; set; }

        /// <summary>
        /// Internal URL used when displaying tongue.png emote
        /// </summary>
        public string ToungeEmoteUrl { get; set; }

        /// <summary>
        /// Internal URL used when displaying wink.png emote
        /// </summary>
        public string WinkEmoteUrl { get; set; }

        /// <summary>
        /// Internal URL used when displaying face-angel.png emoticon
        /// </summary>
        public string AngelEmoticonUrl { get; set; }

        /// <summary>
        /// Internal URL used when displaying face-crying.png emoticon
        /// </summary>
        public string CryingEmoticonUrl { get; set; }

        /// <summary>
        /// Internal URL used when displaying face-devilish.png emoticon
        /// </summary>
        public string DevilishEmoticonUrl { get; set; }

        /// <summary>
        /// Internal URL used when displaying face-glasses.png emoticon
        /// </summary>
        public string GlassesEmoticonUrl { get; set; }

        /// <summary>
        /// Internal URL used when displaying face-grin.png emoticon
        /// </summary>
        public string GrinEmoticonUrl { get; set; }

        /// <summary>
        /// Internal URL used when displaying face-kiss.png emoticon
        /// </summary>
        public string KissEmoticonUrl { get; set; }

        /// <summary>
        /// Internal URL used when displaying face-monkey.png emoticon
        /// </summary>
        public string MonkeyEmoticonUrl { get; set; }

        /// <summary>
        /// Internal URL used when displaying face-plain.png emoticon
        /// </summary>
        public string PlainEmoticonUrl { get; set; }

        /// <summary>
        /// Internal URL used when displaying face-sad.png emoticon
        /// </summary>
        public string SadEmoticonUrl { get; set; }

        /// <summary>
        /// Internal URL used when displaying face-smile-big.png emoticon
        /// </summary>
        public string SmileBigEmoticonUrl { get; set; }

        /// <summary>
        /// Internal URL used when displaying face-smile.png emoticon
        /// </summary>
        public string SmileEmoticonUrl { get; set; }

        /// <summary>
        /// Internal URL used when displaying face-surprise.png emoticon
        /// </summary>
        public string SurpriseEmoticonUrl { get; set; }

        /// <summary>
        /// Internal URL used when displaying face-wink.png emoticon
        /// </summary>
        public string WinkEmoticonUrl { get; set; }

        /// <summary>
        /// No "t" parameter is given, so the resource handler falls back to type "2" and sends each
        /// of these as image/png. The links are relative, so they resolve against the path of the
        /// page that uses them.
        /// </summary>
        public ImageUrls()
        {
            // The "r" value is the exact manifest resource name: the default namespace, the
            // Resources folder path joined with dots, then the file name. Moving or renaming an
            // embedded image breaks its link here.
            NoPhotoUrl = "res.axd?r=MangoChat.Resources.Images.nophoto.jpg";

            // The status icons are the first three images the contacts list needs. Each can be
            // replaced with any URL, relative or absolute.
            AvailableIconUrl = "res.axd?r=MangoChat.Resources.Images.status-online.png";
            BusyIconUrl = "res.axd?r=MangoChat.Resources.Images.status-busy.png";
            OfflineIconUrl = "res.axd?r=MangoChat.Resources.Images.status-offline.png";

            PoweredByMangoChatImageUrl = "res.axd?r=MangoChat.Resources.Images.pbmc.png";
            // Emotes live under "Images.emotes" and emoticons under "Images.emoticons". The
            // subfolder part must match where the file is embedded, or the handler finds no
            // resource for the name.
            BigSmileEmoteUrl = "res.axd?r=MangoChat.Resources.Images.emotes.bigsmile.png";
            BoredEmoteUrl = "res.axd?r=MangoChat.Resources.Images.emotes.bored.png";
            ConfusedEmoteUrl = "res.axd?r=MangoChat.Resources.Images.emotes.confused.png";
            FrownEmoteUrl = "res.axd?r=MangoChat.Resources.Images.emotes.frown.png";
            LoveEmoteUrl = "res.axd?r=MangoChat.Resources.Images.emotes.love.png";
            ShockEmoteUrl = "res.axd?r=MangoChat.Resources.Images.emotes.shock.png";
            SmileEmoteUrl = "res.axd?r=MangoChat.Resources.Images.emotes.smile.png";
            ToungeEmoteUrl = "res.axd?r=MangoChat.Resources.Images.emotes.tongue.png";
            WinkEmoteUrl = "res.axd?r=MangoChat.Resources.Images.emotes.wink.png";

            // The emoticon file names keep their "face-" prefix inside the resource name, so each
            // entry below differs from the emote set in both folder and file name.
            AngelEmoticonUrl = "res.axd?r=MangoChat.Resources.Images.emoticons.face-angel.png";
            CryingEmoticonUrl = "res.axd?r=MangoChat.Resources.Images.emoticons.face-crying.png";
            DevilishEmoticonUrl = "res.axd?r=MangoChat.Resources.Images.emoticons.face-devilish.png";
            GlassesEmoticonUrl = "res.axd?r=MangoChat.Resources.Images.emoticons.face-glasses.png";
            GrinEmoticonUrl = "res.axd?r=MangoChat.Resources.Images.emoticons.face-grin.png";
            KissEmoticonUrl = "res.axd?r=MangoChat.Resources.Images.emoticons.face-kiss.png";
            MonkeyEmoticonUrl = "res.axd?r=MangoChat.Resources.Images.emoticons.face-monkey.png";
            PlainEmoticonUrl = "res.axd?r=MangoChat.Resources.Images.emoticons.face-plain.png";
            SadEmoticonUrl = "res.axd?r=MangoChat.Resources.Images.emoticons.face-sad.png";
            SmileBigEmoticonUrl = "res.axd?r=MangoChat.Resources.Images.emoticons.face-smile-big.png";
            SmileEmoticonUrl = "res.axd?r=MangoChat.Resources.Images.emoticons.face-smile.png";
            SurpriseEmoticonUrl = "res.axd?r=MangoChat.Resources.Images.emoticons.face-surprise.png";
            WinkEmoticonUrl = "res.axd?r=MangoChat.Resources.Images.emoticons.face-wink.png";
        }
    }
}
