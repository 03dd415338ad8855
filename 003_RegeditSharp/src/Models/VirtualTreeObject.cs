/*
 * Value type holding a Text string; its Dispose does nothing.
 */
namespace RegeditSharp.Models;

internal struct VirtualTreeObject : IDisposable
{
	public string Text { get; set; }
	public void Dispose()
	{
	}
}
