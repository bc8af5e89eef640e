using System;
using System.Collections.Generic;
using System.Linq;

namespace PelbeTro.Plugin.Barcode
{
  public static class EnumHelper<T>
  {
    /// <summary>
    /// Get all items in the enum as list. 
    /// </summary>
    /// <param name="enumeration">any item in the enum</param>
    /// <param name="sort">true to sort the enums in list</param>
    /// <returns></returns>
    public static List<T> GetAll(T enumeration = default(T), bool sort = true)
    {
      List<T> l_List = (System.Enum.GetValues(enumeration.GetType()) as T[]).Distinct().ToList();

      if (sort) 
        l_List.Sort( (a,b)=>a.ToString().CompareTo(b.ToString()));

      return l_List;
    }
  }
}
