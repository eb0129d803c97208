using System;

namespace norlenex.Editor.ViewModels.Attributes;

/// <summary>
/// 表示一个属性需要在控件初始化后更新一次<br />
/// 标记此属性的方法会在控件初始化完成的时候调用一次<br />
/// 一般此属性需要搭配<see cref="NameAttribute"/> 使用 如果不处理ViewModel中间的某个方法将会被调用<br />
/// eg<br />
/// [NeedUpdate][Name("Boolean")] public partial bool Boolean { get; set; }<br />
/// ViewModel:<br />
/// public void OnBooleanChanged(bool oldValue, bool newValue)<br />
/// UpdateField_Boolean()<br />
/// {<br />
///     Console.WriteLine($"{nameof(OnBooleanChanged)}:{oldValue}-{newValue}");<br />
/// }<br />
/// 注：需要使用<see cref="UsingSourceGenerateViewModelBase"/> 生成基类 (使用SourceGenerateViewModel增强创建的ViewModel是继承自此类型的)<br />
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class NeedUpdateAttribute : Attribute
{
}
