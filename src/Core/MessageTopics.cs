/*
 * Fixed captions and routing for message topics. All gives the four that are offered and their
 * order, and WritesToCompany marks Company and Other as going to the company itself. Label and
 * Detail build the caption and the where-it-goes line, with the company's name filled in.
 */
namespace Weldefen.Core;

public static class MessageTopics
{
    public static readonly MessageTopic[] All =
        { MessageTopic.Register, MessageTopic.Dates, MessageTopic.Company, MessageTopic.Other };

    /// <summary>Whether a message on this topic goes to the company itself.</summary>
    public static bool WritesToCompany(this MessageTopic topic) =>
        topic is MessageTopic.Company or MessageTopic.Other;

    /// <summary>
    /// Any topic not matched above, including Other, reads "Something else".
    /// </summary>
    public static string Label(this MessageTopic topic, string companyName) => topic switch
    {
        MessageTopic.Register => "My holding or payments",
        MessageTopic.Dates => "Upcoming dates",
        MessageTopic.Company => "Something " + companyName + " said",
        _ => "Something else",
    };

    /// <summary>Says where each kind of message goes.</summary>
    public static string Detail(this MessageTopic topic, string companyName, string? registryName) => topic switch
    {
        MessageTopic.Register => registryName == null
            ? "Handled by " + companyName + "'s share registry"
            : "Handled by " + companyName + "'s share registry, " + registryName,
        MessageTopic.Dates => "Answered from the dates Weldefen already has for " + companyName,
        _ => "Goes to " + companyName,
    };
}
