/*
 * Kinds of item published to a pub-sub node: subscriptions, moments and alerts.
 */
namespace Elronia.Models
{
    public enum PubSubNodeItemType
    {
        Subscription,

        Moment,

        Alert,
    }
}
