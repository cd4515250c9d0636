/*
 * Wraps a shared object in a ReaderWriterLockSlim so callers reach it only through delegates run
 * under a read or write lock.
 */
using System;
using System.Threading;

namespace MangoService
{
	/// <summary>
	/// The lock uses the default no-recursion policy, so a delegate that calls Read or Write on the
	/// same instance throws LockRecursionException.
	/// </summary>
	class Locked<T>
	{
		private T _resource;
		private ReaderWriterLockSlim _lock;

		public Locked(T resource)
		{
			_resource = resource;
			_lock = new ReaderWriterLockSlim();
		}

		public void Read(Action<T> ReadAction)
		{
			try
			{
				_lock.EnterReadLock();
				ReadAction(_resource);
			}
			finally
			{
				_lock.ExitReadLock();
			}
		}

		public void Write(Action<T> WriteAction)
		{
			try
			{
				_lock.EnterWriteLock();
				WriteAction(_resource);
			}
			finally
			{
				_lock.ExitWriteLock();
			}
		}
	}
}
