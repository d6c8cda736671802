/*
 * Walks a fixed list in order, one message per request, skipping any that are invalid for the save
 * game. Reaching the end returns null once and rewinds, so every full pass ends with one empty
 * answer.
 */
using System.Collections.Generic;
using System;
using System.Linq;

public class StaticTickerMessageSource : ITickerMessageSource {
    private List<ITickerMessage> Messages;
    private int idx;

    public StaticTickerMessageSource(params ITickerMessage[] messages) {
        Messages = new List<ITickerMessage>(messages);
    }

    public ITickerMessage NextMessage(SaveGame saveGame) {
        ITickerMessage msg;
        do {
            if (idx == Messages.Count) {
                idx = 0;
                return null;
            }
            msg = Messages[idx++];
        } while (!msg.IsValid(saveGame));
        return msg;
    }
}
