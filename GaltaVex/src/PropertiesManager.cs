/*
 * Holds one process-wide static field, CopyContent4ChatRoom, typed as object.
 */
using System.Runtime.CompilerServices;

namespace GaltaVex
{
	/// <summary>
	/// 属性管理器
	/// </summary>
	internal class PropertiesManager
	{
		internal static object CopyContent4ChatRoom;
	}
}
