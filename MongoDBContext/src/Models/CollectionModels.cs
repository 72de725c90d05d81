namespace Models
{
    // The collection types that MongoDbConnection names and no caller reads yet.

    /// <summary>A role document.</summary>
    public class Role { }

    /// <summary>An e-mail configuration document.</summary>
    public class EmailConfiguration { }

    /// <summary>A country document.</summary>
    public class Country { }

    /// <summary>A state document.</summary>
    public class State { }

    /// <summary>A group document.</summary>
    public class Group { }

    /// <summary>A keep-alive document.</summary>
    public class KeepAliveData { }

    /// <summary>A device document.</summary>
    public class DeviceData { }

    /// <summary>An alert event document.</summary>
    public class AlertEventData { }

    /// <summary>An event document.</summary>
    public class EventData { }

    /// <summary>A subscription document.</summary>
    public class SubscriptionModel { }

    /// <summary>A notification document.</summary>
    public class NotificationData { }

    /// <summary>A received message document.</summary>
    public class TableReceivedMessage { }

    /// <summary>An outgoing SOS alert document.</summary>
    public class ForwardMessageDataDTO { }

    /// <summary>A forwarded message document.</summary>
    public class ForwardMessageData { }
}
