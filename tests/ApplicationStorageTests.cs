/*
 * Tests ApplicationStorage with the test class itself as the IJSRuntime it calls. localStorage
 * calls go to an in-memory dictionary, cookie reads return a settable string, and eval scripts are
 * recorded. Each test drives the storage, then checks the dictionary, the recorded scripts or the
 * returned values. xUnit builds a fresh instance per test, so state does not carry between tests.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LibApplicationStorage.Client;
using Microsoft.JSInterop;
using Xunit;

namespace LibApplicationStorage.Tests;

public class ApplicationStorageTests : IJSRuntime
{
    private readonly Dictionary<string, string> _items = new();
    private readonly List<string> _written = new();
    private readonly ApplicationStorage _storage;
    private string _cookie = "";

    public ApplicationStorageTests() => _storage = new ApplicationStorage(this);

    /// <summary>
    /// Routes calls by identifier. getItem returns the stored string, or null when absent. Any call
    /// whose first argument is exactly document.cookie returns _cookie, whatever its identifier.
    /// Other eval calls are recorded in _written.
    /// </summary>
    public ValueTask<T> InvokeAsync<T>(string identifier, object[] args)
    {
        string arg = (string)args[0];
        object result = identifier == "localStorage.getItem" ? _items.GetValueOrDefault(arg) : null;
        if (identifier == "localStorage.setItem")
            _items[arg] = (string)args[1];
        else if (identifier == "localStorage.removeItem")
            _items.Remove(arg);
        else if (arg == "document.cookie")
            result = _cookie;
        else if (identifier == "eval")
            _written.Add(arg);
        return ValueTask.FromResult((T)result);
    }

    public ValueTask<T> InvokeAsync<T>(string identifier, CancellationToken token, object[] args) =>
        InvokeAsync<T>(identifier, args);

    /// <summary>
    /// Parses the text between expires= and the next semicolon as a date and returns days from now.
    /// A cookie set for seven days gives about 7, and a past date gives a negative value.
    /// </summary>
    private static double DaysLeft(string script) =>
        (DateTime.Parse(script.Split("expires=")[1].Split(';')[0]).ToUniversalTime() - DateTime.UtcNow).TotalDays;

    [Fact]
    public async Task SaveThenGetReturnsValueAndRaisesValueChanged()
    {
        var changed = new List<(string, object)>();
        _storage.ValueChanged += (key, value) => changed.Add((key, value));
        int[] numbers = { 1, 2 };
        await _storage.Save("numbers", numbers, false);
        await _storage.Save("user", "Ada", false);
        _items["broken"] = "{";

        Assert.Equal(numbers, await _storage.Get<int[]>("numbers"));
        Assert.Equal("Ada", await _storage.Get<string>("user"));
        Assert.Equal<(string, object)>([("numbers", numbers), ("user", "Ada")], changed);
        Assert.Empty(_written);
        Assert.Null(await _storage.Get<int[]>("missing"));
        // The stored text cannot be parsed, and the test expects the type default 0 rather than an
        // exception.
        Assert.Equal(0, await _storage.Get<int>("broken"));
    }

    [Fact]
    public async Task SaveWithCookiesWritesCookieFor300Days()
    {
        await _storage.Save("user", "Ada", true);

        Assert.Matches("^document.cookie = \"user=Ada; expires=.+; path=/\"$", _written[0]);
        Assert.InRange(DaysLeft(_written[0]), 299.9, 300.1);
    }

    [Fact]
    public async Task RemoveDeletesItemAndExpiresCookie()
    {
        _items["user"] = "Ada";
        await _storage.Remove("user");

        Assert.Empty(_items);
        Assert.Contains("\"user=null;", _written[0]);
        Assert.True(DaysLeft(_written[0]) < 0);
    }

    [Fact]
    public async Task SetValueExpiresAfterGivenDaysOrAtSessionEnd()
    {
        await _storage.SetValue("b", "2", 7);
        // Zero days expects an empty expires attribute, which makes a session cookie.
        await _storage.SetValue("c", "3", 0);

        Assert.InRange(DaysLeft(_written[0]), 6.9, 7.1);
        Assert.Equal("document.cookie = \"c=3; expires=; path=/\"", _written[1]);
    }

    [Fact]
    public async Task GetValueReadsExactlyNamedCookieOrDefault()
    {
        // Names match case-sensitively, so Theme and theme read different values.
        _cookie = "user=Ada; Theme=dark; theme=light";

        Assert.Equal("dark", await _storage.GetValue("Theme"));
        Assert.Equal("light", await _storage.GetValue("theme"));
        Assert.Equal("none", await _storage.GetValue("missing", "none"));
    }
}
