/*
 * RaisePropertyChanged turns a lambda such as s => s.Login into the name "Login" and forwards it
 * to the view model's own RaisePropertyChanged, so names are checked by the compiler; AddRange
 * appends items one at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;

namespace PelbeTro.Video.AddIn.Export.YouTube.ViewModels
{
    public static class ViewModelExtensions
    {
        public static void RaisePropertyChanged<T, TProperty>(this T baseViewModel, Expression<Func<T, TProperty>> expression) where T : BaseViewModel
        {
            baseViewModel.RaisePropertyChanged(GetPropertyName(baseViewModel, expression));
        }


        /// <summary>
        /// owner is never read; it only lets T be inferred. A conversion wrapping a member access,
        /// as when TProperty is object, is unwrapped; any other body throws
        /// NotImplementedException.
        /// </summary>
        public static string GetPropertyName<T, TProperty>(this T owner, Expression<Func<T, TProperty>> expression)
        {
            var body = expression.Body as MemberExpression;
            if (body == null)
            {
                var ubody = expression.Body as UnaryExpression;
                if (ubody != null)
                {
                    body = ubody.Operand as MemberExpression;
                    if (body == null)
                    {
                        throw new NotImplementedException();
                    }
                }
                else
                {
                    throw new NotImplementedException();
                }
            }

            var propertyName = body.Member.Name;

            return propertyName;
        }

        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            // Each Add raises its own collection change notification; a null items sequence throws
            // when enumerated.
            foreach (var i in items)
            {
                collection.Add(i);
            }
        }
    }
}
