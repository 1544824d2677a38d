using System;

namespace Core.Shared.Interfaces.Dispose
{
	/// <summary>
	/// Disposes what was pushed onto it, last first, when it is disposed itself.
	/// </summary>
	public interface IDisposeStack : IDisposable
	{
		void Push(IDisposable disposable);
	}
}
