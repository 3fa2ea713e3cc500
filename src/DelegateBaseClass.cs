using System;
using System.Windows;
namespace ZENDENO.DataActivity
{
  /// <summary>
  /// Generic callback types for marshalling calls across threads, for methods taking zero to five
  /// parameters.
  /// </summary>
  public class DelegateBaseClass
  {
    #region 委托 Delegate
    #region 无参数委托
    /// <summary>  
    /// 多线程，调用带0个参数的方法
    /// 在使用之前必须先实例化
    /// </summary>  
    public delegate void BaseTypeDelegate();
    #endregion

    #region 带参数委托
    /// <summary>  
    /// 多线程，调用带1个参数的方法
    /// </summary>  
    /// <typeparam name="ParamType1">参数类型一</typeparam>  
    /// <param name="param1">参数一</param>  
    public delegate void BaseTypeDelegate<ParamType1>(ParamType1 param1);
    /// <summary>  
    /// 多线程，调用带2个参数的方法
    /// </summary>  
    /// <typeparam name="ParamType1">参数类型一</typeparam>  
    /// <typeparam name="ParamType2">参数类型二</typeparam>  
    /// <param name="param1">参数一</param>  
    /// <param name="param2">参数二</param>  
    public delegate void BaseTypeDelegate<ParamType1, ParamType2>(ParamType1 param1, ParamType2 param2);
    /// <summary>  
    /// 多线程，调用带3个参数的方法
    /// </summary>  
    /// <typeparam name="ParamType1">参数类型一</typeparam>  
    /// <typeparam name="ParamType2">参数类型二</typeparam>  
    /// <typeparam name="ParamType3">参数类型三</typeparam>  
    /// <param name="param1">参数一</param>  
    /// <param name="param2">参数二</param>  
    /// <param name="param3">参数三</param>  
    public delegate void BaseTypeDelegate<ParamType1, ParamType2, ParamType3>(ParamType1 param1, ParamType2 param2, ParamType3 param3);
    /// <summary>  
    /// 多线程，调用带4个参数的方法
    /// </summary>  
    /// <typeparam name="ParamType1">参数类型一</typeparam>  
    /// <typeparam name="ParamType2">参数类型二</typeparam>  
    /// <typeparam name="ParamType3">参数类型三</typeparam>  
    /// <typeparam name="ParamType4">参数类型四</typeparam>  
    /// <param name="param1">参数一</param>  
    /// <param name="param2">参数二</param>  
    /// <param name="param3">参数三</param>  
    /// <param name="param4">参数四</param>  
    public delegate void BaseTypeDelegate<ParamType1, ParamType2, ParamType3, ParamType4>(ParamType1 param1, ParamType2 param2, ParamType3 param3, ParamType4 param4);
    /// <summary>  
    /// 多线程，调用带5个参数的方法
    /// </summary>  
    /// <typeparam name="ParamType1">参数类型一</typeparam>  
    /// <typeparam name="ParamType2">参数类型二</typeparam>  
    /// <typeparam name="ParamType3">参数类型三</typeparam>  
    /// <typeparam name="ParamType4">参数类型四</typeparam>  
    /// <typeparam name="ParamType5">参数类型五</typeparam>  
    /// <param name="param1">参数一</param>  
    /// <param name="param2">参数二</param>  
    /// <param name="param3">参数三</param>  
    /// <param name="param4">参数四</param>  
    /// <param name="param5">参数五</param>  
    public delegate void BaseTypeDelegate<ParamType1, ParamType2, ParamType3, ParamType4, ParamType5>(ParamType1 param1, ParamType2 param2, ParamType3 param3, ParamType4 param4, ParamType5 param5);
    #endregion
    #endregion
  }
}
