/*
 * Extension methods for reflected properties, used to set their display order and read their UI
 * attributes. GetPropertiesSorted orders properties by a key built from each property's metadata
 * token. Every attribute getter goes through CmostGetAttribute, which returns the first matching
 * attribute or null, and each getter turns that result into a name, label, description, read-only
 * flag or unit text.
 */
using System.ComponentModel;
using SYVOLIA.CmostPlus.Basics;
using CForce2.Engine;
using System.Reflection;

namespace CForce2.ViewModels;

public static class ReflectionHelper
{
    // 取得屬性排序(方便顯示 for JSON 字串)
    public static PropertyInfo[] GetPropertiesSorted(this Type type)
    {
        //  列出一些要優先排序的屬性
        string[] propertyNamesUsedToOrder = new string[] { "Name", "NameForUI", "VarName", "VarNameForUI" };
        // Keys are kept in a parallel array so that Array.Sort can reorder pInfos by them.
        PropertyInfo[] pInfos = type.GetProperties();
        int[] priorities = new int[pInfos.Length];
        for (int i = 0; i < pInfos.Length; i++)
        {

            PropertyInfo pInfo = pInfos[i];
            // A property declared on this type keeps its token as its key. An inherited one is
            // lowered by 99999, so it sorts ahead of a declared property whose token is less than
            // 99999 above its own. For example, an inherited 0x17000005 gets a key below a
            // declared 0x17000003.
            if (pInfo.DeclaringType == type)
            {
                //var declaring type的屬性
                priorities[i] = pInfo.MetadataToken;
            }
            else
            {
                //inherit type的屬性
                priorities[i] = pInfo.MetadataToken - 99999;

            }

            if (propertyNamesUsedToOrder.Contains(pInfo.Name))
            {
                // Property tokens are far above zero, so key 0 puts these name-like properties
                // first. Array.Sort is unstable, so their order among themselves is not fixed.
                priorities[i] = 0;
            }

        }

        //將排序索引陣列 priorities 內部做排序，同時讓目標陣列 properties 進行相同方式的排序，最後陣列字典中對應的 properties 陣列即為排序後的結果。
        Array.Sort(priorities, pInfos);
        return pInfos;
    }

    /// <summary>
    /// 申請屬性的「註記」
    /// </summary>
    public static Attribute? CmostGetAttribute(this PropertyInfo pInfo, Type attributeType)
    {
        var vals = pInfo.GetCustomAttributes(attributeType, false);
        if (vals.Length >= 1)
        {
            return vals[0] as Attribute;
        }
        return null;
    }

    /// <summary>
    /// 申請屬性的「註記」
    ///  NeedDataGridViewColumnAttribute
    /// </summary>
    public static NeedDataGridViewColumnAttribute? CmostGetNeedDataGridViewColumnAttribute(this PropertyInfo pInfo)
    {
        var attr = pInfo.CmostGetAttribute(typeof(NeedDataGridViewColumnAttribute));
        // The cast cannot fail, because CmostGetAttribute only yields attributes of the requested
        // type or null.
        return attr is null ? null : (NeedDataGridViewColumnAttribute)attr;
    }

    /// <summary>
    /// 申請屬性的「註記」
    /// <para>DisplayNameAttribute</para>
    /// </summary>
    public static string CmostGetDisplayName(this PropertyInfo pInfo) 
    {
        var attr = pInfo.CmostGetAttribute(typeof(DisplayNameAttribute));
        // Without a DisplayNameAttribute the property name is used, so a plain property Depth
        // shows as "Depth".
        return attr is null ? pInfo.Name : ((DisplayNameAttribute)attr).DisplayName;        
    }
    public static string CmostGetLabel(this PropertyInfo pInfo)
    {
         // The label appends a colon to the display name, for example "Depth:".
         return $"{pInfo.CmostGetDisplayName()}:";
    }
    /// <summary>
    /// 申請屬性的「註記」
    /// <para>DescriptionAttribute</para>
    /// </summary>
    public static string? CmostGetDescription(this PropertyInfo pInfo)
    {
        var attr = pInfo.CmostGetAttribute(typeof(DescriptionAttribute)) as DescriptionAttribute;
        return attr?.Description;
    }

    /// <summary>
    /// A property with no setter counts as read-only whatever its attributes say. Otherwise
    /// ReadOnlyAttribute decides, and a missing attribute means false.
    /// </summary>
    public static bool CmostGetReadOnly(this PropertyInfo pInfo)
    {
        //不可增益就算是read only
        if (pInfo.CanWrite is false)
        {
            return true;
        }
        var attr = pInfo.CmostGetAttribute(typeof(ReadOnlyAttribute));
        return attr is not null && ((ReadOnlyAttribute)attr).IsReadOnly;
    }

    public static string CmostGetUnitString(this PropertyInfo pInfo)
    {
        var attr = pInfo.CmostGetAttribute(typeof(UnitStringAttribute));
        if (attr is null)
        {
            return string.Empty;
        }

        var unitAttr = attr as UnitStringAttribute;
        // A UnitString of "m" gives "(m)". A missing attribute gives an empty string, so
        // concatenating the result adds nothing.
        return "(" + unitAttr!.UnitString + ")";
    }

}
