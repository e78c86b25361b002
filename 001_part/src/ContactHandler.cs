#region 委托及事件处理

/// <summary>
/// 收到联系人时的委托处理
/// </summary>
public unsafe delegate void ContactQueryDelegate(libts.service.ios.framework._ContactInfo* info);

/// <summary>
/// 收到联系组时的委托处理
/// </summary>
public unsafe delegate void GroupQueryDelegate(libts.service.ios.framework._ContactGroupInfo* info);


#endregion
