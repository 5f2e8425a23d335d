/// <summary>
/// TryParse-shaped delegate: returns a bool and gives the parsed key through its out parameter.
/// </summary>
public delegate bool StringToKeyFunc<KeyType>(string str, out KeyType val);
