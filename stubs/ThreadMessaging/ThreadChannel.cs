// Stand-in for ThreadMessaging.ThreadChannel of the ThreadMessaging library (not served by any
// registry): a bounded blocking queue between the threads of one process.
using System.Collections;
using System.Threading;

namespace ThreadMessaging
{
	/// <summary>
	/// Send waits while capacity messages are queued, Receive waits while none is; both wait in
	/// Monitor.Wait, so Thread.Interrupt ends the wait with ThreadInterruptedException.
	/// </summary>
	public class ThreadChannel
	{
		private readonly Queue queue = new Queue();
		private readonly int capacity;

		public ThreadChannel(int capacity)
		{
			this.capacity = capacity;
		}

		public void Send(object message)
		{
			lock (queue)
			{
				while (queue.Count >= capacity)
					Monitor.Wait(queue);
				queue.Enqueue(message);
				Monitor.PulseAll(queue);
			}
		}

		public object Receive()
		{
			lock (queue)
			{
				while (queue.Count == 0)
					Monitor.Wait(queue);
				object message = queue.Dequeue();
				Monitor.PulseAll(queue);
				return message;
			}
		}
	}
}
