// Stand-in for the client library's reasons why a user is subscribed to the e-mails of an object.
namespace Codice.CM.Common
{
    public enum ObjectSubscriptionReason
    {
        Unknown,
        OldSubscriptionUnknownReason,
        ActorCreatesObject,
        AssignedMaintainer,
        Watcher,
        ActorChangesObjectState,
        ActorParticipates
    }
}
