/// <summary>
/// Same TryParse shape as StringToKeyFunc, but for values of type T.
/// </summary>
public delegate bool StringToValueFunc<T>(string str, out T val);
