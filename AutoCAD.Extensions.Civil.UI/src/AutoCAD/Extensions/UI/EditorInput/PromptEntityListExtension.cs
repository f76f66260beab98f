using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

using AutoCAD.Extensions.DatabaseServices;
using AutoCAD.Extensions.Detail.DatabaseServices;
using AutoCAD.Extensions.EditorInput;
using AutoCAD.Extensions.UI.Controls;
using AutoCAD.Extensions.UI.Dialogs;

namespace AutoCAD.Extensions.UI.EditorInput;

public static class PromptEntityListExtension
{
  /// <summary>
  /// The keyword that opens the list instead of picking in the drawing.
  /// </summary>
  public const string ListKeyword = "Liste";

  /// <summary>
  /// Prompts for an entity of type T, or, with the keyword Liste, shows the ids that selectableIds gives
  /// in a list window, each shown by its member displayMemberPath. A pick in the drawing counts only when
  /// that list has it; otherwise the prompt's message is written and the status is Error. Enter gives None.
  /// </summary>
  public static PromptEntityIdResult<T> GetEntityId<T>(this Editor ed, string message, Func<IEnumerable<ObjectId<T>>> selectableIds, string displayMemberPath)
    where T : DBObject
  {
    var peo = new PromptEntityOptions(message);
    peo.SetRejectMessage(message);
    peo.AddAllowedClass(typeof(T), false);
    peo.Keywords.Add(ListKeyword, ListKeyword, ListKeyword, true, true);
    peo.AppendKeywordsToMessage = true;
    peo.AllowNone = true;

    var per = ed.GetEntity(peo);
    if (per.Status == PromptStatus.OK)
    {
      var picked = (ObjectId<T>)per.ObjectId;
      if (selectableIds().Any(id => id == picked))
        return new PromptEntityIdResult<T>(PromptStatus.OK, per.StringResult, picked, per.PickedPoint);
      ed.WriteMessage(message);
      return new PromptEntityIdResult<T>(PromptStatus.Error, per.StringResult, ObjectId<T>.Null, Point3d.Origin);
    }
    else if (per.Status == PromptStatus.Keyword)
    {
      var id = ShowList(message, selectableIds(), displayMemberPath);
      return new PromptEntityIdResult<T>(id.IsNull ? PromptStatus.Cancel : PromptStatus.OK, string.Empty, id, Point3d.Origin);
    }
    else
      return new PromptEntityIdResult<T>(per.Status, per.StringResult, ObjectId<T>.Null, Point3d.Origin);
  }

  /// <summary>
  /// In a method of its own, so that a prompt answered by a pick never loads the window classes.
  /// </summary>
  static ObjectId<T> ShowList<T>(string title, IEnumerable<ObjectId<T>> ids, string displayMemberPath) where T : DBObject
  {
    var window = new ListWindow<T>(new ListBox<T>(new ListedObjects<T>(ids, displayMemberPath))) { Title = title };
    return window.ShowDialog() == true ? window.SelectedObjectId : ObjectId<T>.Null;
  }
}
