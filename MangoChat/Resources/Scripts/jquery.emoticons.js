
/* jquery.emoticons: $(el).emoticons() turns the text codes in el's text into the emote and
   emoticon images of MangoChatConfig.Images, one code per image. */
(function ($) {
    var images = MangoChatConfig.Images, codes = {
        ':D': images.BigSmileEmoteUrl, '|-)': images.BoredEmoteUrl, ':S': images.ConfusedEmoteUrl,
        ':(': images.FrownEmoteUrl, '<3': images.LoveEmoteUrl, ':O': images.ShockEmoteUrl,
        ':)': images.SmileEmoteUrl, ':P': images.ToungeEmoteUrl, ';)': images.WinkEmoteUrl,
        'O:-)': images.AngelEmoticonUrl, ":'(": images.CryingEmoticonUrl, '>:-)': images.DevilishEmoticonUrl,
        'B-)': images.GlassesEmoticonUrl, ':-D': images.GrinEmoticonUrl, ':-*': images.KissEmoticonUrl,
        ':(|)': images.MonkeyEmoticonUrl, ':-|': images.PlainEmoticonUrl, ':-(': images.SadEmoticonUrl,
        ':-))': images.SmileBigEmoticonUrl, ':-)': images.SmileEmoticonUrl, ':-O': images.SurpriseEmoticonUrl,
        ';-)': images.WinkEmoticonUrl
    };
    // Longest codes first, so that ':-))' is not read as ':-)' followed by ')'.
    var pattern = new RegExp('(' + $.map($.map(codes, function (url, code) { return code; }).sort(function (a, b) {
        return b.length - a.length;
    }), function (code) { return code.replace(/[|()*?.\\]/g, '\\$&'); }).join('|') + ')');

    $.fn.emoticons = function () {
        return this.each(function () {
            $(this).contents().filter(function () { return this.nodeType == 3; }).each(function () {
                var parts = this.nodeValue.split(pattern), nodes = [];
                $.each(parts, function (i, part) {
                    nodes.push(i % 2 ? $('<img class="mc-emoticon" />').attr({ src: codes[part], alt: part, title: part })[0]
                        : document.createTextNode(part));
                });
                $(this).replaceWith($(nodes));
            });
        });
    };
})(jQuery);
