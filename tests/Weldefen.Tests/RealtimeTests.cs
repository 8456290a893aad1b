/*
 * Checks that Realtime.Parse reads a new-message payload only when its conversation id, text and
 * sender are present. The cases cover both id spellings and a string isFromCompany.
 */
using System.Text.Json;
using Weldefen.Core;
using Xunit;

namespace Weldefen.Tests;

public class RealtimeTests
{
    /// <summary>
    /// Either _id or id is read. A quoted "true" does not count as from the company, and a missing
    /// text or conversationId gives no message.
    /// </summary>
    [Theory]
    [InlineData("""{"conversationId":"k1","message":{"_id":"m1","text":"Hello","senderId":"ir","isFromCompany":true,"senderName":"Acme IR","createdAt":"2025-06-10T01:00:00Z"}}""", "m1", true)]
    [InlineData("""{"conversationId":"k1","message":{"id":"m2","text":"Hi","senderId":"u1","isFromCompany":"true"}}""", "m2", false)]
    [InlineData("""{"conversationId":"k1","message":{"id":"m3","senderId":"u1"}}""", null, false)]
    [InlineData("""{"message":{"id":"m4","text":"Hi","senderId":"u1"}}""", null, false)]
    public void A_new_message_needs_its_conversation_id_text_and_sender(string payload, string? id, bool fromCompany)
    {
        var message = Realtime.Parse(JsonDocument.Parse(payload).RootElement);
        Assert.Equal(id, message?.Id);
        Assert.Equal(fromCompany, message?.IsFromCompany ?? false);
    }
}
