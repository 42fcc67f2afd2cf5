using System.Collections.Generic;

namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.Types
{
  /// <summary>
  /// Специальный класс нужен, чтобы выделять агрегаты,
  /// представляющие собой список строковых значений(нох в конструкторе запроса),
  /// среди значений-строк, собранных в функции сбора.
  /// </summary>
  public class ValueList : List<string>
  {
  }
}
