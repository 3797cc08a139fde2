// Stand-in for ThreadMessaging.ProcessMailBox of the ThreadMessaging library (not served by any
// registry): a one-message mailbox shared between processes by name, kept as files in a folder
// under the temp path.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace ThreadMessaging
{
	/// <summary>
	/// The box is the folder ThreadMessaging&lt;display&gt;/&lt;name&gt; under the temp path: the
	/// original's names live in one session, and the session here is the X display (DISPLAY),
	/// whose window ids, the names used, repeat on other displays. "message" holds the serialized
	/// content, and "ready" appears once it is written completely; the box is full while "message"
	/// exists. Every open box leaves a file "holder.&lt;process id&gt;.&lt;id&gt;": when the last
	/// holder is disposed, or its process is gone, a message still in the box is dropped, as the
	/// original's named memory and semaphores vanish with their last handle.
	/// </summary>
	public class ProcessMailBox : IDisposable
	{
		private static readonly TimeSpan poll = TimeSpan.FromMilliseconds(20);
		private readonly string folder;
		private readonly string message;
		private readonly string ready;
		private readonly string holder;

		/// <summary>size is the original's shared memory size in bytes; files need no limit.</summary>
		public ProcessMailBox(string name, int size)
		{
			folder = Path.Combine(Path.GetTempPath(), "ThreadMessaging" + Environment.GetEnvironmentVariable("DISPLAY"), name);
			message = Path.Combine(folder, "message");
			ready = Path.Combine(folder, "ready");
			Directory.CreateDirectory(folder);
			DropIfUnheld();
			holder = Path.Combine(folder, "holder." + Process.GetCurrentProcess().Id + "." + Guid.NewGuid().ToString("N"));
			File.Create(holder).Dispose();
		}

		/// <summary>Waits until a message is in the box, then takes it out.</summary>
		public object Content
		{
			get
			{
				// Renaming "ready" is atomic, so of several readers waiting on one box only one takes
				// the message; the others go on waiting, as on the original's semaphore.
				string taken = ready + "." + Guid.NewGuid().ToString("N");
				while (true)
				{
					try { File.Move(ready, taken); break; }
					catch (IOException) { Thread.Sleep(poll); }
				}
				object content;
				using (FileStream stream = File.OpenRead(message))
					content = new BinaryFormatter().Deserialize(stream);
				File.Delete(message);
				File.Delete(taken);
				return content;
			}
		}

		/// <summary>Waits while the box is full; false when it is still full after timeout.</summary>
		public bool SetContent(object content, TimeSpan timeout)
		{
			Stopwatch waited = Stopwatch.StartNew();
			while (true)
			{
				try
				{
					// CreateNew fails while the box holds a message, also against other processes.
					using (FileStream stream = new FileStream(message, FileMode.CreateNew))
						new BinaryFormatter().Serialize(stream, content);
					File.Create(ready).Dispose();
					return true;
				}
				catch (IOException)
				{
					if (waited.Elapsed >= timeout)
						return false;
					Thread.Sleep(poll);
				}
			}
		}

		public void Dispose()
		{
			File.Delete(holder);
			DropIfUnheld();
		}

		private void DropIfUnheld()
		{
			foreach (string file in Directory.GetFiles(folder, "holder.*"))
			{
				try
				{
					Process.GetProcessById(int.Parse(Path.GetFileName(file).Split('.')[1]));
					return;
				}
				catch (ArgumentException)
				{
					File.Delete(file);
				}
			}
			File.Delete(ready);
			File.Delete(message);
		}
	}
}
