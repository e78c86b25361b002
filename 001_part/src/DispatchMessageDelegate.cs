#region Using Directives
#endregion


/// <summary>
/// Dispatch Message Delegate
/// </summary>
/// <param name="message">Message</param>
public delegate void DispatchMessageDelegate(object message);
