/*
 * Stack on top of an observable collection: the top is the last element, so Push appends and Pop
 * removes the last index, and each change raises the collection's notifications.
 */
using System;
using System.Collections.ObjectModel;

namespace PelbeTro.Utilities.Collections
{
		public class ObservableStack<T> : ObservableCollection<T>
		{
				public bool IsEmpty
				{
						get { return Count == 0; }
				}

				public T Peek()
				{
						if (IsEmpty)
								throw new InvalidOperationException("Empty stack.");
						return this[Count - 1];
				}

				public T Pop()
				{
						if (IsEmpty)
								throw new InvalidOperationException("Empty stack.");

						var result = this[Count - 1];
						RemoveAt(Count - 1);
						return result;
				}

				public void Push(T item)
				{
						Add(item);
				}
		}
}
