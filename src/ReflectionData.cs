/// <summary>
/// 用反射机制创建的数据
/// 反射机制将保存数据的变量与下标关联，
/// 名字不是ID，可以修改，下标绑定有效
/// </summary>
using UnityEngine;
using System.Reflection;

/// <summary>
/// Gives access to fields by position: every method indexes the array that GetType().GetFields()
/// returns for the actual subclass, and looks that array up again on each call.
/// </summary>
public class ReflectionData
{
    public ReflectionData()
    {

    }

    //设置字段值
    public bool setFieldValue(int index, object value)
    {
        // An index at or past the field count returns false and changes nothing.
        FieldInfo[] tempFields = this.GetType().GetFields();
        //设置的下标超出最大值
        if (index >= tempFields.Length)
        {
            return false;
        }
        else
        {   
            // FieldInfo.SetValue throws if value cannot be assigned to the field's type.
            tempFields[index].SetValue(this, value);
            return true;
        }       
    }
    //获取字段值，范型
    public T getFieldValue<T>(int index)
    {
        FieldInfo[] tempFields = this.GetType().GetFields();
        if (index >= tempFields.Length)
        {
            return default(T);
        }
        else
        {
            // For a value-type field the cast unboxes, so T must match the field's type exactly.
            // An index out of range gives default(T).
            return (T)tempFields[index].GetValue(this);
        }
            
    }

    //获取字段值，参数是下标，返回的值是储存的类型，需要进行类型转化
    public object getFieldValue(int index)
    {
        FieldInfo[] tempFields = this.GetType().GetFields();
        if (index >= tempFields.Length)
        {
            return null;
        }
        else
        {
            return tempFields[index].GetValue(this);
        }
    }
    //获取数据字段
    public FieldInfo getField(int index)
    {
        FieldInfo[] tempFields = this.GetType().GetFields();
        if (index >= tempFields.Length)
        {
            return null;
        }
        else
        {
            return tempFields[index];
        }
    }

    //获取数据字段
    public FieldInfo getField(string name)
    {
        // Matches the name case-sensitively and returns the first match, or null when nothing
        // matches.
        FieldInfo[] tempFields = this.GetType().GetFields();
        foreach (var item in tempFields)
        {
            if (name == item.Name)
            {
                return item;
            }
        }
        return null;
            
    }
}
