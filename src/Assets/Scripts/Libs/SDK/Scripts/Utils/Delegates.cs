/*
 * Builds a delegate of an event's exact handler type through expression trees, so a parameterless
 * Action can be attached to any event found by reflection.
 */
using System;
using System.Reflection;

namespace Mimenia.SDK
{
    using System.Linq.Expressions;

    public static class Delegates
    {
        // a handler of the event's own type that ignores its arguments and calls _action
        public static Delegate Make(EventInfo _event, Action _action)
        {
            Type _type = _event.EventHandlerType;
            MethodInfo _invoke = _type.GetMethod("Invoke");
            ParameterExpression[] _parameters = Array.ConvertAll(_invoke.GetParameters(), _p => Expression.Parameter(_p.ParameterType, _p.Name));
            Expression _body = Expression.Invoke(Expression.Constant(_action));
            if (_invoke.ReturnType != typeof(void))
                _body = Expression.Block(_body, Expression.Default(_invoke.ReturnType));
            return Expression.Lambda(_type, _body, _parameters).Compile();
        }
    }
}
