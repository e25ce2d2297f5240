/*
 * Caches the organisation's resources and the current user's details in static fields, loaded on
 * demand through a user service. RefreshCashResources loads the department tree and derives a flat
 * resource list from it. It then builds an id lookup and fetches the user info, the user's own
 * resource and the admin flag. Each getter calls it when its field is null. The department and
 * resource lists also reload while IsResourceScheduleChanged is true. The lookup must be built
 * before GetCurrentUser runs, because that method reads it.
 */
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;

using Elvedex.RPM.CommonInterfaces;
using Elvedex.RPM.Data;
using Elvedex.RPM.Data.Models;
using Elvedex.RPM.Common.Helpers;

namespace Elvedex.RPM.DatabaseCash
{
	public static class CashResources
	{
		private static ResourceHashCollection _resourceHashCollection;

		private static Resource _currentUser;
		private static List<Resource> _allDepartments;
		private static List<Resource> _allResources;
		private static RpmUserInfo _currentUserInfo;
		private static readonly IUserService _userService;
		private static readonly IMessageBoxService _messageBoxService;

		/// <summary>
		/// Runs once, on first use of the class, so ServiceLocator.Current must already be
		/// configured by then.
		/// </summary>
		static CashResources()
		{
			_userService = ServiceLocator.Current.GetInstance<IUserService>();
			_messageBoxService = ServiceLocator.Current.GetInstance<IMessageBoxService>();
		}

		public static Resource CurrentUser
		{
			get
			{
				if (_currentUser == null)
				{
					RefreshCashResources();
				}
				return _currentUser;
			}
		 }

		public static RpmUserInfo CurrentUserInfo
		{
			get
			{
				if (_currentUserInfo == null)
				{
					_currentUserInfo = _userService.GetCurrentUserInfo();
				}
				return _currentUserInfo;
			}
		}

		public static int CurrentUserId
		{
			get
			{
				return CurrentUserInfo.Id;
			}
		}

		public static bool IsResourceScheduleChanged { get; set; }

		public static List<Resource> AllDepartments
		{
			get
			{
				// Setting IsResourceScheduleChanged to true forces the next read to reload;
				// RefreshCashResources sets it back to false when it finishes.
				var isNotCashed = _allDepartments == null || IsResourceScheduleChanged;
				if (isNotCashed)
				{
					RefreshCashResources();
				}
				return _allDepartments;
			}
		}

		public static List<Resource> AllResources
		{
			get
			{
				var isNotCashed = _allResources == null || IsResourceScheduleChanged;
				if (isNotCashed)
				{
					RefreshCashResources();
				}
				return _allResources;
			}
		}

		private static bool? _isCurrentUserRpmAdmin;
		public static bool IsCurrentUserRpmAdmin
		{
			get
			{
				if (_isCurrentUserRpmAdmin == null)
				{
					// The nullable field caches a false result too, so the service is asked only
					// once until the next refresh.
					_isCurrentUserRpmAdmin = _userService.GetCurrentUserRpmAdminStatus();
				}
				return _isCurrentUserRpmAdmin.Value;
			}
		}

		public static void RefreshCashResources()
		{
			FileLogger.PluginLoadLog("(GetAllResources) Получаем список всех ресурсов");
			_allDepartments = _userService.GetAllResources();
			// The list built from the tree by ResourcesTreeToList feeds both AllResources and the
			// id lookup below.
			_allResources = _allDepartments.ResourcesTreeToList();
			_resourceHashCollection = new ResourceHashCollection(_allResources);
			FileLogger.PluginLoadLog("(GetAllResources) Cписок ресурсов получен");
			FileLogger.PluginLoadLog("(GetCurrentUserInfo) Получаем информацию о пользователе");
			IsResourceScheduleChanged = false;
			// CurrentUserId reads this field, so it must be assigned before GetCurrentUser is
			// called.
			_currentUserInfo = _userService.GetCurrentUserInfo();
			IsResourceScheduleChanged = true;
			_currentUser = GetCurrentUser(_currentUserInfo);
			_isCurrentUserRpmAdmin = _userService.GetCurrentUserRpmAdminStatus();
			IsResourceScheduleChanged = false;
			FileLogger.PluginLoadLog("(GetCurrentUserInfo) Информация о пользователе получена");
		}

		public static Resource GetResourceById(int id)
		{
			// A missing lookup triggers a full refresh, which refetches the user data as well.
			if (_resourceHashCollection == null)
			{
				RefreshCashResources();
			}
			if (!_resourceHashCollection.Contains(id))
			{
				return null;
			}
			return _resourceHashCollection[id];
		}

		private static Resource GetCurrentUser(RpmUserInfo userInfo)
		{
			// During a refresh the lookup already exists, so this call does not start another
			// refresh.
			var currentUser = GetResourceById(CurrentUserId);

			// When the user's id is not in the lookup, a warning is shown and a fallback resource
			// is built from the user info.
			if (currentUser == null)
			{
				_messageBoxService.ShowWarning(Ru.RPM.Localization.Properties.Resources.NotCorrectSettingsTitle,
					string.Format(Ru.RPM.Localization.Properties.Resources.NotCorrectSettingsMessage, System.Environment.NewLine));

				currentUser = new Resource
				{
					Login = userInfo.Login,
					Name = userInfo.FullName,
					IsAdmin = userInfo.IsAdmin,
					ResourceId = userInfo.Id
				};
			}
			return currentUser;
		}

		public static bool IsCurrentUser(Resource resource)
		{
			if (resource == null)
			{
				return false;
			}
			// Reading CurrentUser may trigger a full refresh on first use.
			return CurrentUser.IsSameEmployee(resource);
		}
	}
}
