/*
 * Tests the static CashResources cache against fake user and message-box services reached through
 * the global CommonServiceLocator. The locator is set once per fixture, and the fakes are static,
 * so each test changes their fields instead of replacing them. Before every test, LoadTree
 * rebuilds one department with two people, makes person 12 the current user and calls
 * RefreshCashResources. The tests then check what the cache hands out, and when it reads the
 * services again: on an explicit refresh, or on a read after IsResourceScheduleChanged is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Elvedex.RPM.CommonInterfaces;
using Elvedex.RPM.Data.Models;
using NUnit.Framework;

namespace Elvedex.RPM.DatabaseCash.Tests
{
	[TestFixture]
	public class CashResourcesTests
	{
		/// <summary>
		/// Static because the locator built in SetLocator captures these exact instances for the
		/// whole fixture; a new fake per test would never be seen by CashResources.
		/// </summary>
		private static readonly FakeUserService UserService = new FakeUserService();
		private static readonly FakeMessageBoxService MessageBoxService = new FakeMessageBoxService();

		private Resource _design;
		private Resource _ivanov;
		private Resource _petrov;

		[OneTimeSetUp]
		public void SetLocator()
		{
			// TestServiceLocator looks services up by type alone, so each interface maps to
			// exactly one fake.
			var locator = new TestServiceLocator(new Dictionary<Type, object>
			{
				{ typeof(IUserService), UserService },
				{ typeof(IMessageBoxService), MessageBoxService }
			});
			// SetLocatorProvider is process-wide, so every CashResources call in any test resolves
			// through this locator.
			ServiceLocator.SetLocatorProvider(() => locator);
		}

		[SetUp]
		public void LoadTree()
		{
			_ivanov = new Resource { ResourceId = 11, Login = "ivanov", Name = "Иванов" };
			_petrov = new Resource { ResourceId = 12, Login = "petrov", Name = "Петров" };
			// Children = { ... } is a collection initializer: it calls Add on the list Resource
			// already holds, so the tree is design with ivanov then petrov beneath it.
			_design = new Resource { ResourceId = 1, Name = "Конструкторский отдел", Children = { _ivanov, _petrov } };
			UserService.Departments = new List<Resource> { _design };
			// Id 12 is petrov's ResourceId, so the refresh below should find the current user
			// inside the tree.
			UserService.UserInfo = new RpmUserInfo { Id = 12, Login = "petrov", FullName = "Петров" };
			UserService.IsRpmAdmin = true;
			// The fake outlives each test, so warnings from an earlier test must be dropped before
			// this refresh.
			MessageBoxService.Warnings.Clear();
			// Refreshing after the fakes are set gives every test the same starting cache.
			CashResources.RefreshCashResources();
		}

		[Test]
		public void CurrentUserIsFoundInTheTreeByTheUsersId()
		{
			Assert.AreSame(_petrov, CashResources.CurrentUser);
			Assert.AreEqual(12, CashResources.CurrentUserId);
			Assert.AreEqual("petrov", CashResources.CurrentUserInfo.Login);
			CollectionAssert.IsEmpty(MessageBoxService.Warnings);
		}

		[Test]
		public void UserMissingFromTheTreeIsWarnedAndGetsStandAloneRecord()
		{
			// Id 99 matches no resource in the tree, which sends the refresh down its warning
			// path.
			UserService.UserInfo = new RpmUserInfo { Id = 99, Login = "sidorov", FullName = "Сидоров", IsAdmin = true };

			CashResources.RefreshCashResources();

			Assert.AreEqual(1, MessageBoxService.Warnings.Count);
			// Each warning is stored as { title, message }, so [0][0] is the title and [0][1] the
			// message.
			Assert.AreEqual(Ru.RPM.Localization.Properties.Resources.NotCorrectSettingsTitle, MessageBoxService.Warnings[0][0]);
			StringAssert.Contains(Environment.NewLine, MessageBoxService.Warnings[0][1]);
			var user = CashResources.CurrentUser;
			Assert.AreEqual(99, user.ResourceId);
			Assert.AreEqual("sidorov", user.Login);
			Assert.AreEqual("Сидоров", user.Name);
			Assert.IsTrue(user.IsAdmin);
			// The stand-alone record for the current user is not added to the id lookup.
			Assert.IsNull(CashResources.GetResourceById(99));
		}

		[Test]
		public void RpmAdminStatusIsReloadedByRefresh()
		{
			Assert.IsTrue(CashResources.IsCurrentUserRpmAdmin);

			UserService.IsRpmAdmin = false;
			// Changing the fake alone leaves the cached flag as it was; only the refresh on the
			// next line reads it again.
			Assert.IsTrue(CashResources.IsCurrentUserRpmAdmin);
			CashResources.RefreshCashResources();

			Assert.IsFalse(CashResources.IsCurrentUserRpmAdmin);
		}

		[Test]
		public void DepartmentsAreTheTreeAndResourcesTheFlatList()
		{
			CollectionAssert.AreEqual(new[] { _design }, CashResources.AllDepartments);
			// The flat list has each parent before its children, in child order: 1, then 11, then
			// 12.
			CollectionAssert.AreEqual(new[] { _design, _ivanov, _petrov }, CashResources.AllResources);
		}

		[Test]
		public void ResourcesAreReloadedOnlyWhenScheduleChanged()
		{
			// A snapshot, not zero: the counter is static and already counts the calls made by
			// earlier setups.
			var calls = UserService.GetAllResourcesCalls;
			var sales = new Resource { ResourceId = 2, Name = "Отдел продаж" };
			UserService.Departments = new List<Resource> { _design, sales };

			// Still one department, and no new GetAllResources call: reads come from the cache.
			Assert.AreEqual(1, CashResources.AllDepartments.Count);
			Assert.AreEqual(calls, UserService.GetAllResourcesCalls);

			CashResources.IsResourceScheduleChanged = true;

			// This read reloads and picks up the new department; the flag on the next line is
			// expected to be cleared by that same read.
			CollectionAssert.AreEqual(new[] { _design, _ivanov, _petrov, sales }, CashResources.AllResources);
			Assert.IsFalse(CashResources.IsResourceScheduleChanged);
			Assert.AreSame(sales, CashResources.GetResourceById(2));
		}

		[Test]
		public void ResourceIsFoundByIdAndUnknownIdGivesNull()
		{
			Assert.AreSame(_ivanov, CashResources.GetResourceById(11));
			Assert.IsNull(CashResources.GetResourceById(404));
		}

		[Test]
		public void IsCurrentUserComparesByIdAndIsFalseForNull()
		{
			// A fresh Resource with id 12 counts as the current user, so the match is by id, not
			// by reference.
			Assert.IsTrue(CashResources.IsCurrentUser(new Resource { ResourceId = 12 }));
			Assert.IsFalse(CashResources.IsCurrentUser(_ivanov));
			Assert.IsFalse(CashResources.IsCurrentUser(null));
		}

		[Test]
		public void LocalizedStringsAreReadFromTheEmbeddedResources()
		{
			Assert.AreEqual("Неверные настройки", Ru.RPM.Localization.Properties.Resources.NotCorrectSettingsTitle);
			// The message carries a {0} placeholder for string.Format to fill.
			StringAssert.Contains("{0}", Ru.RPM.Localization.Properties.Resources.NotCorrectSettingsMessage);
		}
	}
}
