/*
 * Pairs a notification message with its message type, compared by value.
 */
namespace Drarelix.Viper.Model;

public readonly record struct NodeNotification(string Message, NotificationMessageType Type);
