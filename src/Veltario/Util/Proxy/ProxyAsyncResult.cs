/*
 * Tracks an asynchronous proxy operation: Begin stores the state and clears completion, Complete
 * marks it done and signals the wait handle, which is only created when first requested.
 */
using System;
using System.Threading;

namespace Veltario.Util.Proxy
{
	/// <summary>
	/// Tracks the state of an asynchronous proxy operation.
	/// </summary>
	internal class ProxyAsyncResult : IAsyncResult
	{
		object      m_state  = null;
		internal bool isCompleted = true;

		ManualResetEvent m_event;
		
		internal void Begin(object state)
		{
			m_state = state;
			isCompleted = false;
			
			if(m_event != null)
				m_event.Reset();
		}
		
		internal void Complete()
		{
			lock(this)
			{
				isCompleted = true;
				
				if(m_event != null)
					m_event.Set();
			}
		}
		
		public bool IsCompleted
		{	get { return isCompleted; } }
		
		public bool CompletedSynchronously
		{	get { return false; } }
		
		public object AsyncState
		{	get { return m_state; } }
		
		public WaitHandle AsyncWaitHandle
		{
			get
			{
				lock(this)
				{
					// Created under the same lock as Complete and started signalled if the
					// operation already finished, so a waiter never misses an earlier completion.
					if(m_event == null) m_event = new ManualResetEvent(isCompleted);
					return m_event;
				}
			}
		}
	}
}
