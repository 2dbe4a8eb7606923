/*
 * Storage contract with typed Get, Save and Remove, string SetValue and GetValue with cookie
 * lifetimes, and a ValueChanged event carrying key and value.
 */
using System;
using System.Threading.Tasks;

namespace LibApplicationStorage.Common;

public interface IApplicationStorage
{
    event Action<string, object> ValueChanged;
    Task<T> Get<T>(string key);
    Task Remove(string key);
    Task Save<T>(string key, T value, bool withCookies);
    Task SetValue(string key, string value, int? days = null);
    Task<string> GetValue(string key, string def = "");
}
