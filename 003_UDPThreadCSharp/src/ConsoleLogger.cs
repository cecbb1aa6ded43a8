/*
 * Serializes console output across threads with one static mutex shared by every logger.
 */
using System;
using System.Threading;

namespace UDPThreadCSharp
{
	class ConsoleLogger
	{
		private static Mutex mutex = new Mutex();

		public void print(String str)
		{
			mutex.WaitOne();
			Console.WriteLine(str);
			mutex.ReleaseMutex();
		}
	}
}
