/*
 * Minimal test doubles: a user service that hands back whatever its public fields hold, a message
 * box that records warnings instead of showing them, and a service locator backed by a
 * type-to-instance dictionary. Tests set the fields before calling the code under test and read
 * them afterwards.
 */
using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Elvedex.RPM.CommonInterfaces;
using Elvedex.RPM.Data.Models;

namespace Elvedex.RPM.DatabaseCash.Tests
{
	internal class FakeUserService : IUserService
	{
		public List<Resource> Departments = new List<Resource>();
		public RpmUserInfo UserInfo;
		public bool IsRpmAdmin;
		/// <summary>
		/// Counts GetAllResources calls so a test can tell a cached read from a reload.
		/// </summary>
		public int GetAllResourcesCalls;

		public List<Resource> GetAllResources()
		{
			GetAllResourcesCalls++;
			// Returns the same list instance, so a test that assigns Departments changes what the
			// next reload sees.
			return Departments;
		}

		public RpmUserInfo GetCurrentUserInfo()
		{
			return UserInfo;
		}

		public bool GetCurrentUserRpmAdminStatus()
		{
			return IsRpmAdmin;
		}
	}

	internal class FakeMessageBoxService : IMessageBoxService
	{
		/// <summary>
		/// Each entry is a two-element array: the title, then the message.
		/// </summary>
		public List<string[]> Warnings = new List<string[]>();

		public void ShowWarning(string title, string message)
		{
			Warnings.Add(new[] { title, message });
		}
	}

	internal class TestServiceLocator : ServiceLocatorImplBase
	{
		private readonly Dictionary<Type, object> _services;

		public TestServiceLocator(Dictionary<Type, object> services)
		{
			_services = services;
		}

		protected override object DoGetInstance(Type serviceType, string key)
		{
			// The key is ignored; asking for an unregistered type throws from the dictionary
			// indexer.
			return _services[serviceType];
		}

		protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
		{
			// Every type has exactly one instance, so "all instances" is that one in a
			// single-element array.
			return new[] { _services[serviceType] };
		}
	}
}
