using System;
using System.Reflection;
using ZLib;

namespace ReflectionInvocation
{
	class ReflectionHelper
	{
		/// <summary>
		/// Метод вызова метода через Reflection
		/// </summary>
		/// <param name="type">Тип объекта</param>
		/// <param name="methodName">Имя метода</param>
		/// <param name="args">Аргументы метода</param>
		/// <param name="error">Вывод: ошибка</param>
		/// <returns></returns>
		public static object CreateAndInvoke(Type type, string methodName, object[] args, out string error)
		{
			object instance = Activator.CreateInstance(type);
			return InvokeMethod(instance, methodName, args, out error);
		}

		/// <summary>
		/// Метод вызова метода через Reflection
		/// </summary>
		/// <param name="instance">Объект</param>
		/// <param name="methodName">Имя метода</param>
		/// <param name="args">Аргументы метода</param>
		/// <param name="error">Вывод: ошибка</param>
		/// <returns></returns>
		public static object InvokeMethod(object instance, string methodName, object[] args, out string error)
		{
			error = null;
			Type type = instance.GetType();
			MethodInfo method = null;
			object result = null;
			try
			{
				try
				{
					method = type.GetMethod(methodName,
						BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
				}
				catch (Exception ex)
				{
					try
					{
						BaseComm.AddStaticDiagMess(MessageLevel.Debug,
							StringLookup.Messages.UIKKu3Vv8(8170) + ex.Message + StringLookup.Messages.UIKKu3Vv8(8218) +
							instance.ToString() +
							StringLookup.Messages.UIKKu3Vv8(8224) + methodName);
					}
					catch (Exception ex2)
					{
						BaseComm.AddStaticDiagMess(MessageLevel.Error,
							StringLookup.Messages.UIKKu3Vv8(8244) +
							ex2.Message);
					}
				}

				// вызов метода
				try
				{
					result = method.Invoke(instance, args);
				}
				catch(Exception ex)
				{
					error = (ex.InnerException ?? ex).Message;
					BaseComm.AddStaticDiagMess(MessageLevel.Error,
							StringLookup.Messages.UIKKu3Vv8(8294) +
							ex.Message);
				}
			}
			catch (Exception ex)
			{
				BaseComm.AddStaticDiagMess(MessageLevel.Error,
						StringLookup.Messages.UIKKu3Vv8(8344) + ex.Message);
			}
			return result;
		}
	}
}
