using System;
using System.Collections.Generic;

namespace TypeResolution
{
	/*
	 * Класс для реализации ресурсов на сервере
	*/
	class TypeResolver
	{
		/// <summary>
		/// Список загруженных объектов - ресурсов
		/// </summary>
		Dictionary<string, object> resources;


		/// <summary>
		/// Этапы получения конечного объекта:
		///   1) проверяем наличие объекта в таблице по имени target
		///   2) пытаемся найти объект в пространстве имен по типу названия
		///   3) если пространства имен нет - создаем объект, используя Reflection
		/// Объект сохраняется в таблице
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public object ResolveType(string name)
		{
			object result = null;
			string typeName;
			Type singletonType;
			string simpleName;
			Type resolvedType;
			try
			{
				if (this.resources.ContainsKey(name))
				{
					result = this.resources[name];
				}
				else
				{
					typeName = name.Split(new char[] { ',' })[0];
					foreach (object singleton in ZLib.BaseComm.singletons)
					{
						singletonType = singleton.GetType();
						// преобразование вида
						// system.String, mscorlib, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b77a5c561934e089
						// в простой тип сортами QWORD.Module1
						simpleName = singletonType.ToString().Split(new char[] { ',' })[0].Trim();
						if (simpleName == typeName)
						{
							this.resources[name] = singleton;
							return singleton;
						}
					}
					resolvedType = AssemblyTypeResolver.ResolveType(name);
					foreach (object singleton in ZLib.BaseComm.singletons)
					{
						singletonType = singleton.GetType();
						if (resolvedType.IsAssignableFrom(singletonType))
						{
							this.resources[name] = singleton;
							return singleton;
						}
					}
					try
					{
						result = System.Activator.CreateInstance(resolvedType);
					}
					catch (Exception ex)
					{
						throw new Exception(StringLookup.Messages.UIKKu3Vv8(7652) + name + StringLookup.Messages.UIKKu3Vv8(7716) + ex.Message);
					}
					if (result == null)
					{
						if (resolvedType == null)
						{
							throw new Exception(StringLookup.Messages.UIKKu3Vv8(7864) + name + StringLookup.Messages.UIKKu3Vv8(7934));
						}
					}
					this.resources[name] = result;
				}
			}
			catch (Exception ex)
			{
				throw new Exception(StringLookup.Messages.UIKKu3Vv8(8082) + ex.Message + StringLookup.Messages.UIKKu3Vv8(8104));
			}
			if (result == null)
			{
				throw new Exception(StringLookup.Messages.UIKKu3Vv8(8110) + name + StringLookup.Messages.UIKKu3Vv8(8128));
			}
			return result;
		}

		/// <summary>
		/// Конструктор класса
		/// </summary>
		public TypeResolver()
		{
			this.resources = new Dictionary<string, object>();
		}
	}
}
