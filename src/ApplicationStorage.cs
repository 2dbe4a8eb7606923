/*
 * Stores values in browser localStorage through JS interop and can mirror them into cookies, which
 * are read back by parsing document.cookie. Save writes non-string values as JSON, may also write
 * a cookie through SetValue, then raises ValueChanged. Get reverses this and returns default on
 * missing or unparseable data. Remove clears both stores.
 */
using System;
using System.Threading.Tasks;
using System.Text.Json;
using LibApplicationStorage.Common;
using Microsoft.JSInterop;

namespace LibApplicationStorage.Client;

public class ApplicationStorage : IApplicationStorage
{
    private readonly IJSRuntime _jsRuntime;
    private string expires = "";
    
    public ApplicationStorage(IJSRuntime jsRuntime)
    {
        _jsRuntime = jsRuntime;
        // Computed once, 300 days ahead; later cookies written with no day count reuse this same
        // date.
        expires = DateToUTC(300);
    }
    
    public event Action<string, object> ValueChanged;
    
    public async Task<T> Get<T>(string key)
    {
        string json = await _jsRuntime.InvokeAsync<string>("localStorage.getItem", key);
        
        if(string.IsNullOrWhiteSpace(json)) return default(T);
        // Save stores strings unquoted, so deserializing them as JSON would fail.
        if (typeof(T) == typeof(string)) return (T)(object)json;

        try
        {
            return JsonSerializer.Deserialize<T>(json);
        }
        catch
        {
            return default(T);
        }
    }

    public async Task Remove(string key)
    {
        await _jsRuntime.InvokeVoidAsync("localStorage.removeItem", key);
        // A date 100 days in the past makes the browser drop the cookie.
        string utc = DateToUTC(-100);
        await SetCookie($"{key}=null; expires={utc}; path=/");
    }

    public async Task Save<T>(string key, T value, bool withCookies)
    {
        // Strings are stored raw rather than JSON-quoted, so localStorage holds plain text.
        string valueStr = typeof(T) == typeof(string) ? value.ToString() : JsonSerializer.Serialize(value);
        await _jsRuntime.InvokeVoidAsync("localStorage.setItem", key, valueStr);
        
        if (withCookies)
            await SetValue(key, valueStr);
        
        ValueChanged?.Invoke(key, value);
    }
    
    public async Task SetValue(string key, string value, int? days = null)
    {
        // Null days uses the construction-time date, positive days a fresh one, and zero or
        // negative an empty expires attribute.
        string expiresValue = days == null ? expires : (days > 0 ? DateToUTC(days.Value) : "");
        await SetCookie($"{key}={Uri.EscapeDataString(value ?? "")}; expires={expiresValue}; path=/");
    }
    
    public async Task<string> GetValue(string key, string def = "")
    {
        string cookie = await GetCookie();
        if (string.IsNullOrEmpty(cookie))
            return def;
        
        foreach (string pair in cookie.Split(';'))
        {
            // For "a=1; b=2", the fragment " b=2" trims to key "b"; fragments without a key before
            // '=' are skipped.
            if (string.IsNullOrEmpty(pair) || pair.IndexOf('=') <= 0)
                continue;
            
            string cookieKey = pair.Substring(0, pair.IndexOf('=')).Trim();
            if (cookieKey == key)
                return Uri.UnescapeDataString(pair.Substring(pair.IndexOf('=') + 1));
        }

        return def;
    }
    
    private async Task SetCookie(string value)
    {
        // Serializing makes the cookie text a quoted JS string literal for eval.
        await _jsRuntime.InvokeVoidAsync("eval", "document.cookie = " + JsonSerializer.Serialize(value));
    }
    
    private async Task<string> GetCookie()
    {
        return await _jsRuntime.InvokeAsync<string>("eval", "document.cookie");
    }
    
    private static string DateToUTC(int days)
    {
        DateTime date = DateTime.Now.AddDays(days).ToUniversalTime();
        // "R" gives the RFC 1123 date format that the cookie expires attribute uses.
        return date.ToString("R");
    }
}
