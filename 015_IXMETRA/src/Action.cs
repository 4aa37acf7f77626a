/*
 * Wraps a delegate that takes no, one or two arguments behind IAction, so Perform, Invoke and the
 * EventHandler from Handler all run the same callback. The static Create overloads choose the
 * wrapper class from the delegate's arity and capture any arguments when the wrapper is created.
 * The CreateHandler overloads return only the event handler, ready to attach to an event. Only
 * Action holds a delegate that Reset, Set and Add can change; the parameter classes fix the
 * delegate and arguments in their constructors.
 */
using System;

namespace IXMETRA
{
	public class Action : IAction
	{
		/// <summary>
		/// Null until a constructor, Set or Add assigns it; Perform skips the call while it is
		/// null.
		/// </summary>
		private ActionDelegate toPerform = null;

		#region obpsolete. Removable
		public Action()
		{ }

		public Action( ActionDelegate toSet )
		{
			toPerform = toSet;
		}
		#endregion

		static public IAction Create()
		{
			// With no delegate, Perform does nothing until Set or Add is called on the returned
			// object.
			return new Action();
		}

		static public IAction Create( ActionDelegate del )
		{
			return new Action(del);
		}

		static public IAction Create<T>( ActionDelegate1<T> del, T param )
		{
			return new ActionParam<T>( del, param );
		}

		static public IAction Create<T,U>( ActionDelegate2<T,U> del, T param1, U param2 )
		{
			return new ActionParam2<T,U>( del, param1, param2 );
		}

		//// Static Handler methods

		static public EventHandler CreateHandler()
		{
			// The handler is the only reference to the new Action, so its delegate can no longer
			// be changed through Set or Add.
			return Create().Handler;
		}

		static public EventHandler CreateHandler( ActionDelegate del )
		{
			return Create( del ).Handler;
		}

		static public EventHandler CreateHandler<T>( ActionDelegate1<T> del, T param )
		{
			return Create<T>(del, param).Handler;
		}

		static public EventHandler CreateHandler<T,U>( ActionDelegate2<T,U> del, T param1, U param2 )
		{
			return Create<T,U>(del, param1, param2).Handler;
		}

		/// <summary>
		/// Removes currently set delegate.
		/// </summary>
		public void Reset()
		{
			toPerform = null;
		}

		/// <summary>
		/// Replaces currently set delegate with
		/// specified one.
		/// </summary>
		public void Set( ActionDelegate toSet )
		{
			toPerform = toSet;
		}

		/// <summary>
		/// Add specified delegate to any currently
		/// set delegate.
		/// </summary>
		public void Add( ActionDelegate toAdd )
		{
			// Delegate combination appends, so Add on a null field acts like Set, and repeated
			// Adds run every delegate in the order added.
			toPerform += toAdd;
		}

		/// <summary>
		/// Invoke the currntly set delegate.
		/// typically used on top of Reset, Set and Add metheds.
		/// </summary>
		public void Perform()
		{
			if ( toPerform != null )
				toPerform();
		}

		public void Invoke()
		{
			Perform();
		}

		public void EventMethod( object obj, EventArgs args )
		{
			Invoke();
		}

		public EventHandler Handler
		{
			// Each get builds a new EventHandler, but -= still removes one obtained earlier
			// because delegate equality compares target and method.
			get { return new EventHandler( EventMethod ); }
		}
	}

	public class ActionParam<T> : IAction
	{
		public ActionParam( ActionDelegate1<T> _paramDel, T _param )
		{
			paramDel = _paramDel;
			param = _param;
		}

		public void Perform()
		{
			if ( paramDel != null )
				paramDel( param );
		}

		public void Invoke()
		{
			Perform();
		}

		public void EventMethod( object obj, EventArgs args )
		{
			Invoke();
		}

		public EventHandler Handler
		{
			get { return new EventHandler( EventMethod ); }
		}

		private ActionDelegate1<T> paramDel;
		private T param;
	}

	public class ActionParam2<T,U> : IAction
	{
		public ActionParam2( ActionDelegate2<T,U> _paramDel, T _param1, U _param2 )
		{
			paramDel = _paramDel;
			param1 = _param1;
			// For value types, the copies taken here are what every Perform passes.
			param2 = _param2;
		}

		public void Perform()
		{
			if ( paramDel != null )
				paramDel( param1, param2 );
		}

		public void Invoke()
		{
			Perform();
		}
		public void EventMethod( object obj, EventArgs args )
		{
			Invoke();
		}

		public EventHandler Handler
		{
			get { return new EventHandler( EventMethod ); }
		}

		private ActionDelegate2<T,U> paramDel;
		private T param1;
		private U param2;
	}
}
