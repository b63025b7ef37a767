/*
 * Declares a string-keyed value store with typed reads, where the GetValue overload is picked by
 * the type of the default argument and booleans use separate methods.
 */
namespace QualeZo.Services.IsolatedStorage {
  public interface IIsolatedStorage {
    bool Contains(string key);
    
    string GetValue(string key, string defaultValue = null);

    int GetValue(string key, int defaultValue = 0);

    long GetValue(string key, long defaultValue = 0);

    bool GetBooleanValue(string key, bool defaultValue);

    void SetValue(string key, string value);

    void SetBooleanValue(string key, bool value);
  }
}
