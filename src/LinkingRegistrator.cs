/*
 * Keeps a stack of linkers whose top is exposed as CurrentLinker, or null when empty. Creating a
 * StackRegistration pushes its linker, and disposing it pops, restoring the outer one.
 */
using System.Collections.Generic;

namespace SolmeTix.Extended.iOS
{
	public static class LinkingRegistrator
	{
		public class StackRegistration : System.IDisposable
		{
			public StackRegistration(ViewFrameLinker linker) {
				PushLinker(linker);
			}

			~StackRegistration() {
				Dispose(false);
			}

			public void Dispose()
			{
				Dispose(true);
				System.GC.SuppressFinalize(this);
			}

			/// <summary>
			/// The finalizer does not pop, so an undisposed registration stays on the stack.
			/// </summary>
			protected virtual void Dispose(bool disposing)
			{
				if (disposing)
				{
					PopLinker();
				}
			}
		}

		static readonly Stack<ViewFrameLinker> _linkerStack = new Stack<ViewFrameLinker>();
		public static ViewFrameLinker CurrentLinker { get; private set; }

		static void PushLinker(ViewFrameLinker linker) {
			_linkerStack.Push(linker);
			CurrentLinker = linker;
		}

		/// <summary>
		/// Pop removes the top whichever registration asks, so disposals must run in reverse
		/// creation order.
		/// </summary>
		static void PopLinker() {
			_linkerStack.Pop();
			if (_linkerStack.Count == 0)
				CurrentLinker = null;
			else
				CurrentLinker = _linkerStack.Peek();
		}
	}
}
