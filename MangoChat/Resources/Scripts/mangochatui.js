
/* MangoChatUI: the widget. A contacts window and one chat window per conversation along the
   bottom of the page, built from MangoChatTemplates with jquery.tmpl and set up by
   MangoChatConfig. Window states are kept in the DialogStates cookie, contact group states in
   the ContactGroupState cookie. */
var MangoChatUI = (function ($) {
    var config = MangoChatConfig, lit = config.Literals, images = config.Images;
    var groupChat = config.GroupChatEnabled && config.GroupChatAvailable;
    var client, bar, contactsWindow, contacts = {}, contactsJson, windows = {}, unread = [], titleTimer;
    var dialogStates = readCookie('DialogStates'), groupStates = readCookie('ContactGroupState');

    function readCookie(name) {
        var value = $.cookie(name);
        return value ? $.evalJSON(value) : {};
    }

    function saveCookie(name, value) {
        $.cookie(name, $.toJSON(value), { path: '/' });
    }

    function render(id, data) {
        return $.tmpl(id, $.extend({ Literals: lit, Images: images, IsTrial: config.IsTrial }, data));
    }

    function statusIcon(status) {
        return status == 1 ? images.AvailableIconUrl : status == 2 || status == 3 ? images.BusyIconUrl : images.OfflineIconUrl;
    }

    function statusText(status) {
        return status == 1 ? lit.Available : status == 2 || status == 3 ? lit.Busy : lit.Offline;
    }

    function avatar(user) {
        var known = contacts[user.UserId] || (user.UserId == client.user.UserId ? client.user : user);
        return known.ImageUrl || images.NoPhotoUrl;
    }

    // States: 1 maximized, 2 minimized, 3 closed.
    function setState(win, key, state) {
        win.toggleClass('mc-minimized', state == 2).toggle(state != 3);
        win.find('.mc-toggle').text(state == 2 ? '+' : '_').attr('title', state == 2 ? lit.Maximize : lit.Minimize);
        dialogStates[key] = state;
        saveCookie('DialogStates', dialogStates);
    }

    function initState(win, key, defaultState) {
        setState(win, key, key in dialogStates ? dialogStates[key] : defaultState);
        win.find('.mc-toggle').click(function () {
            setState(win, key, win.hasClass('mc-minimized') ? 1 : 2);
            return false;
        });
    }

    function notice(win, text) {
        render('notice', { Text: text }).appendTo(win.find('.mc-messages'));
    }

    function chatWindow(id, title, isGroup) {
        var win = windows[id];
        if (win) return win.find('.mc-title').text(title).end();
        win = windows[id] = render('chat', { Title: title, StatusIcon: isGroup ? images.AvailableIconUrl : statusIcon((contacts[id] || {}).Status) }).appendTo(bar);
        initState(win, id, config.DefaultChatDialogState);
        win.find('.mc-close').click(function () {
            if (isGroup) client.removeFromGroup(id, client.user.UserId);
            setState(win, id, 3);
            return false;
        });
        var typed = 0;
        win.find('.mc-input').keydown(function (e) {
            var text = $.trim(this.value);
            if (e.which == 13) {
                if (text && isGroup) client.sendGroupMessage(id, text);
                else if (text) {
                    client.sendMessage({ UserId: id, Username: win.find('.mc-title').text() }, text);
                    addMessage(win, client.user, text, new Date());
                }
                this.value = '';
                return false;
            }
            if (!isGroup && new Date() - typed > 3000) {
                typed = new Date();
                client.sendTyping(id);
            }
        });
        if (groupChat) {
            notice(win, isGroup ? lit.GroupStartAnnouncement : lit.ChatStartAnnouncement);
            win.droppable({
                accept: '.mc-contact',
                hoverClass: 'mc-drophover',
                drop: function (e, ui) {
                    var userId = ui.draggable.attr('data-userid');
                    if (isGroup) client.addToGroup(id, userId);
                    else if (userId != id) client.newGroup([client.user.UserId, id, userId]);
                }
            });
        }
        return win;
    }

    // A window that a new message reaches is shown again if the user had closed it.
    function reopen(win, id, live) {
        if (live && dialogStates[id] == 3) setState(win, id, 1);
        return win;
    }

    function addMessage(win, user, text, time) {
        var message = render('message', {
            Username: user.Username, Avatar: avatar(user), Message: text,
            Time: $.format.date(time, config.TimestampFormat)
        });
        message.find('.mc-text').emoticons();
        win.find('.mc-typing').empty();
        win.find('.mc-messages').append(message).scrollTop(1e6);
    }

    function alertUser(name) {
        if (config.SoundNotificationEnabled && window.soundManager && soundManager.ok()) soundManager.play('mc-notification');
        if (!config.TitleNotificationEnabled || document.hasFocus()) return;
        if ($.inArray(name, unread) < 0) unread.push(name);
        if (titleTimer) return;
        var title = document.title, flag = false;
        titleTimer = setInterval(function () {
            document.title = (flag = !flag) ? lit.NewMessagesFrom.replace('{Usernames}', unread.join(', ')) : title;
        }, 1500);
        $(window).one('focus', function () {
            clearInterval(titleTimer);
            titleTimer = null;
            unread = [];
            document.title = title;
        });
    }

    function showContacts(list) {
        var json = $.toJSON(list), body = contactsWindow.find('.mc-list'), groups = {}, online = 0;
        if (json == contactsJson) return;
        contactsJson = json;
        contacts = {};
        body.empty();
        $.each(list, function (i, contact) {
            contacts[contact.UserId] = contact;
            if (windows[contact.UserId]) windows[contact.UserId].find('.mc-statusicon').attr('src', statusIcon(contact.Status));
            if (contact.Status != 4) online++;
            else if (config.HideOfflineUsers) return;
            var target = body, name = contact.ContactGroup || lit.Ungrouped;
            if (config.GroupsEnabled) {
                if (!groups[name]) {
                    groups[name] = render('contactgroup', { Name: name }).appendTo(body)
                        .toggleClass('mc-collapsed', (name in groupStates ? groupStates[name] : config.DefaultContactGroupState) == 0);
                }
                target = groups[name].find('.mc-groupbody');
            }
            render('contact', {
                UserId: contact.UserId, Username: contact.Username, Avatar: avatar(contact),
                StatusIcon: statusIcon(contact.Status), StatusText: statusText(contact.Status)
            }).appendTo(target);
        });
        body.find('.mc-grouptitle').click(function () {
            var group = $(this).parent().toggleClass('mc-collapsed');
            groupStates[$(this).text()] = group.hasClass('mc-collapsed') ? 0 : 1;
            saveCookie('ContactGroupState', groupStates);
            return false;
        });
        body.find('.mc-contact').click(function () {
            var contact = contacts[$(this).attr('data-userid')];
            var win = reopen(chatWindow(contact.UserId, contact.Username, false), contact.UserId, true);
            win.find('.mc-input').focus();
        });
        if (groupChat) body.find('.mc-contact').draggable({ helper: 'clone', appendTo: 'body', zIndex: 10000 });
        contactsWindow.find('.mc-count').text('(' + online + ')');
        contactsWindow.find('.mc-empty').toggle(online == 0);
    }

    var ui = {
        contacts: showContacts,

        message: function (partner, sender, text, time, live) {
            var win = reopen(chatWindow(partner.UserId, partner.Username, false), partner.UserId, live);
            addMessage(win, sender, text, time);
            if (live) alertUser(sender.Username);
        },

        groupMessage: function (groupId, sender, text, time, live) {
            var win = reopen(chatWindow(groupId, windows[groupId] ? windows[groupId].find('.mc-title').text() : '', true), groupId, live);
            addMessage(win, sender, text, time);
            if (live && sender.UserId != client.user.UserId) alertUser(sender.Username);
        },

        groupAnnouncement: function (info, live) {
            var win = reopen(chatWindow(info.GroupId, info.MemberUsernames, true), info.GroupId, live);
            notice(win, info.AddedUserId ? lit.GroupMemberJoined.replace('{Username}', info.AddedUsername)
                : lit.GroupMemberLeft.replace('{Username}', info.RemovedUsername));
        },

        typing: function (userId, username) {
            var win = windows[userId];
            if (!win) return;
            var typing = win.find('.mc-typing').text(lit.UserIsTyping.replace('{Username}', username));
            clearTimeout(win.data('typing'));
            win.data('typing', setTimeout(function () { typing.empty(); }, 5000));
        },

        sessionEnded: function () {
            bar.remove();
        }
    };

    $(function () {
        client = new MangoChatClient(ui);
        if (!client.user) return;
        var sheets = config.Stylesheets, links = [sheets.ThemeStylesheetUrl, sheets.LayoutStylesheetUrl, sheets.FlashblockStylesheetUrl];
        if (!config.AvatarsEnabled) links.push(sheets.HideAvatarsStylesheetUrl);
        if (config.LeftAlignWindows) links.push(sheets.LeftAlignStylesheetUrl);
        if (config.RTLEnabled) links.push(sheets.RTLStylesheetUrl);
        $.each(links, function (i, url) {
            $('<link rel="stylesheet" type="text/css" />').attr('href', url).appendTo('head');
        });
        $.each(MangoChatTemplates, function (id, markup) { $.template(id, markup); });
        bar = $('<div id="mc-bar"></div>').appendTo('body');
        contactsWindow = render('contacts', {}).appendTo(bar).toggle(config.ContactsWindowVisible);
        initState(contactsWindow, 'contacts', config.DefaultContactsDialogState);
        contactsWindow.find('.mc-status').val(client.session.Status).change(function () {
            client.setStatus(this.value);
        });
        if (config.SoundNotificationEnabled) {
            soundManager.setup({
                url: config.Sm2SwfPath + 'soundmanager2.swf', debugMode: false, preferFlash: false,
                onready: function () {
                    soundManager.createSound({ id: 'mc-notification', url: config.SoundNotificationUrl, type: 'audio/mpeg' });
                }
            });
        }
        client.start();
    });

    return ui;
})(jQuery);
