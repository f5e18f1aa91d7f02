using System;
using System.Collections.Generic;

namespace Stores
{
	/// <summary>
	/// Hands out recycled objects first, and makes new ones with the factory when none is left.
	/// </summary>
	public class ObjectPool<T>
	{
		private Func<T> factory;
		private Stack<T> free = new Stack<T>();

		public ObjectPool(Func<T> factory)
		{
			this.factory = factory;
		}

		public T Get()
		{
			return free.Count > 0 ? free.Pop() : factory();
		}

		public void Recycle(T o)
		{
			free.Push(o);
		}
	}
}
