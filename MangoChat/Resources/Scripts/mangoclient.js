
/* MangoClient: the client of MangoService. It long-polls subscribe.axd for the events of one
   client id, hands each answer to a listener, and publishes events through publish.axd. */
function MangoClient(clientId, listener) {
    this.clientId = clientId;
    this.listener = listener;
    this.timestamp = 0;
    this.index = 0;
}

MangoClient.prototype.listen = function () {
    var self = this, index = self.index++;
    $.ajax({
        url: 'subscribe.axd',
        dataType: 'json',
        cache: false,
        data: { c: self.clientId, t: self.timestamp, i: index },
        success: function (answer) {
            answer = answer || {};
            if (answer.MTS) self.timestamp = answer.MTS;
            self.listener(answer, index);
            if (!answer.SessionInvalid) self.listen();
        },
        error: function () {
            setTimeout(function () { self.listen(); }, 5000);
        }
    });
};

MangoClient.prototype.publish = function (channel, tag, data) {
    $.ajax({
        url: 'publish.axd',
        type: 'POST',
        data: { c: channel, t: tag, d: data, p: this.clientId, s: 'MangoChatService' }
    });
};
