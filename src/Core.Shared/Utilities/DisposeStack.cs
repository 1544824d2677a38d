/*
 * Stack of disposables emptied in reverse push order; after Dispose it is empty, so a second
 * Dispose disposes nothing.
 */
using System;
using System.Collections.Generic;
using Core.Shared.Interfaces.Dispose;

namespace Core.Shared.Utilities
{
	public sealed class DisposeStack : IDisposeStack
	{
		private readonly Stack<IDisposable> disposables = new Stack<IDisposable>();

		public void Push(IDisposable disposable) => disposables.Push(disposable);

		public void Dispose()
		{
			while (disposables.Count > 0) disposables.Pop().Dispose();
		}
	}
}
