
/* MangoChatClient: the chat on top of MangoClient. It reads the signed-in user from the session
   cookie, sends the chat events (messages, typing notices, status, groups) and turns poll answers
   into calls on the UI: contacts, message, groupMessage, typing, groupAnnouncement, sessionEnded. */
function MangoChatClient(ui) {
    var cookie = $.cookie('MangoChatSessionCookie');
    this.ui = ui;
    this.session = cookie ? $.evalJSON(cookie) : null;
    this.user = this.session && this.session.SessionUser;
}

MangoChatClient.ServiceName = 'MangoChatService';

MangoChatClient.prototype = {
    start: function () {
        var self = this;
        self.service = new MangoClient(self.user.UserId, function (answer, index) {
            self.receive(answer, index > 0);
        });
        self.service.listen();
    },

    sendMessage: function (contact, text) {
        this.service.publish('Incoming-' + contact.UserId, 'CHT', $.toJSON({
            ToUserName: contact.Username, FromUserName: this.user.Username,
            UserId: contact.UserId, Username: contact.Username, Message: text
        }));
    },

    sendTyping: function (userId) {
        this.service.publish('Incoming-' + userId, 'TYP', this.user.Username);
    },

    setStatus: function (status) {
        this.service.publish(MangoChatClient.ServiceName, 'SST', status);
    },

    newGroup: function (userIds) {
        this.service.publish(MangoChatClient.ServiceName, 'NGR', userIds.join(','));
    },

    addToGroup: function (groupId, userId) {
        this.service.publish(MangoChatClient.ServiceName, 'GAD', groupId + ',' + userId);
    },

    removeFromGroup: function (groupId, userId) {
        this.service.publish(MangoChatClient.ServiceName, 'GRM', groupId + ',' + userId);
    },

    sendGroupMessage: function (groupId, text) {
        this.service.publish('Group-' + groupId, 'CHT', $.toJSON({
            GroupId: groupId, FromUserId: this.user.UserId, FromUserName: this.user.Username, Message: text
        }));
    },

    // live is false for the answer to a page's first request, which replays the session's history.
    receive: function (answer, live) {
        var ui = this.ui, user = this.user, incoming = 'Incoming-' + user.UserId;
        if (answer.SessionInvalid) return ui.sessionEnded();
        $.each(answer.Events || [], function (i, e) {
            var info = /^\{/.test(e.ExtraInfo) ? $.evalJSON(e.ExtraInfo) : e.ExtraInfo, time = new Date(e.Time);
            if (e.Tag == 'GAN') {
                ui.groupAnnouncement(info, live);
            } else if (e.Tag == 'TYP' && e.Channel == incoming) {
                ui.typing(e.PublisherId, info);
            } else if (e.Tag == 'CHT' && info.GroupId) {
                ui.groupMessage(info.GroupId, { UserId: info.FromUserId, Username: info.FromUserName }, info.Message, time, live);
            } else if (e.Tag == 'CHT' && e.Channel == incoming) {
                var sender = { UserId: e.PublisherId, Username: info.FromUserName };
                ui.message(sender, sender, info.Message, time, live);
            } else if (e.Tag == 'CHT') {
                ui.message({ UserId: info.UserId, Username: info.Username }, user, info.Message, time, false);
            }
        });
        if (answer.Contacts) ui.contacts(answer.Contacts);
    }
};
