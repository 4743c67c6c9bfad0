// Stand-in for ServiceMq's MessageQueue (ServiceMq, not served). The add-in only writes
// typeof(MessageQueue) to find the folder this assembly was loaded from, where it expects
// SecMsg.QueueMonitor.exe beside it; no queue is implemented.
namespace ServiceMq
{
    public class MessageQueue
    {
    }
}
