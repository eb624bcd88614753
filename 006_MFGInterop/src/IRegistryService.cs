/*
 * Get and set pairs for string, bool and int values by key; int reads take a default value that is
 * zero unless one is supplied.
 */
namespace MFGInterop
{
    interface IRegistryService
    {
        string GetRegStrValue(string key);
        void SetRegStrValue(string key, string value);
        bool GetRegBoolValue(string key);
        void SetRegBoolValue(string key, bool value);
        int GetRegIntValue(string key,int defValue=0);
        void SetRegIntValue(string key, int value);
    }
}
