/*
 * Prism pub-sub event whose subscribers receive an int payload when it is published.
 */
using Prism.Events;

namespace AldaNia.Model
{
    public class ViewActivateEvent : PubSubEvent<int>
    {
    }
}
