namespace ServiceLayer.Tests;

public class BaleApiTests(SiteFixture site) : SiteTest(site)
{
    [Fact]
    public void EachKindOfMessageReachesTheBotApi()
    {
        var bale = Get<IBaleApi>();
        // Outside.Bale collects calls from every test, so a fresh chat id lets the filter below
        // pick out only this test's calls.
        var chat = "channel-" + Guid.NewGuid().ToString("N")[..8];
        var file = Path.GetTempFileName();
        File.WriteAllText(file, "invoice 42");
        Outside.BaleUpdates.Enqueue((chat, "/start"));

        Assert.True(bale.SendMessage("bot-1", chat, "<b>سلام</b>"));
        // An empty chat id is expected to return false.
        Assert.False(bale.SendMessage("bot-1", "", "no chat"));
        Assert.True(bale.SendDocument("bot-1", chat, file, "invoice"));
        Assert.True(bale.SendPhoto("bot-1", chat, [1, 2, 3], "p.png", "photo"));
        Assert.True(bale.SendAudioFildId("bot-1", chat, "file-9", performer: "band"));
        Assert.Contains("\"file_id\"", bale.SendVoiceUrl("bot-1", chat, "/v.ogg", "https://shop.example"));
        Assert.Contains("\"ok\":true", bale.SendMessageId(chat, "hi"));
        Assert.Contains($"\"id\":\"{chat}\"", bale.GetUpdates(100));

        var received = Outside.Bale.Where(c => c.Fields["chat_id"] == chat).ToList();
        // GetUpdates adds no call for this chat, and SendMessageId is the last sendMessage. It
        // goes out with "test-bot" rather than "bot-1".
        Assert.Equal(["sendMessage", "sendDocument", "sendPhoto", "sendAudio", "sendVoice", "sendMessage"], received.Select(c => c.Method));
        Assert.Equal(("HTML", "true"), (received[0].Fields["parse_mode"], received[0].Fields["disable_notification"]));
        // "invoice 42" is 10 bytes.
        Assert.StartsWith(Path.GetFileName(file) + " (10 bytes)", received[1].Files["document"]);
        Assert.Equal("p.png (3 bytes)", received[2].Files["photo"]);
        Assert.Equal(("file-9", "band"), (received[3].Fields["audio"], received[3].Fields["performer"]));
        Assert.Equal("https://shop.example/v.ogg", received[4].Fields["voice"]);
        Assert.Equal("test-bot", received[5].Token);
    }
}
