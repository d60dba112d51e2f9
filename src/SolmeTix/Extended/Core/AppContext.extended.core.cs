/*
 * Exposes the global navigation manager through one static, service-resolved property.
 */
using System;
namespace SolmeTix.Extended.Core
{
	public static class AppContext
	{
		public static IGlobalNavigationManager NavigationManager
		{
			get {
				// Resolved anew on every read; nothing cached here.
				return System.Service<IGlobalNavigationManager>.GetInstance();
			}
		}
	}
}
