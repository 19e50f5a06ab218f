/*
 * Caches user head images by user ID, so each image is built once from the client's global user
 * cache and then reused; RemoveUserHead drops an entry so the next request builds it again.
 */
using System.Runtime.CompilerServices;
using System.Windows.Media;
using ESBasic.ObjectManagement.Managers;
using EvteMex;

namespace GaltaVex
{
	/// <summary>
	/// 用户头像管理器
	/// </summary>
	internal class HeadImageSourceManager
	{
		private static ObjectManager<string, ImageSource> manager = new ObjectManager<string, ImageSource>();

		/// <summary>
		/// 根据用户ID获取他的头像ImageSource
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static ImageSource GetUserHeadImageSource(object id)
		{
			ImageSource imageSource = HeadImageSourceManager.manager.Get((string)id);
			// A null lookup counts as a miss, so a null image from GetUserHeadImage is stored but
			// built again on every call.
			bool flag = imageSource == null;
			if (flag)
			{
				ZaltaVex user = App.ResourceCenter.ClientGlobalCache.GetUser((string)id);
				imageSource = (ImageSource)GlobalResourceManager.GetUserHeadImage(user);
				HeadImageSourceManager.manager.Add((string)id, imageSource);
			}
			return imageSource;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void RemoveUserHead(object id)
		{
			HeadImageSourceManager.manager.Remove((string)id);
		}
	}
}
