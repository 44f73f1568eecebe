/*
 * Real-proxy handler that turns each method call on the proxied type into an RpcObject request,
 * sends it synchronously through the ISyncRPCSender and converts the reply into a return message.
 * Construction calls never reach the sender and are answered locally with this proxy's own
 * transparent proxy. A null reply or a reply with an error message becomes a RemoteCallException.
 */
using System;
using System.Reflection;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Services;

namespace RemoteProxying
{
	internal class RpcProxy : RealProxy
	{
		private Type proxiedType;
		private ZLib.ISyncRPCSender sender;


		public RpcProxy(Type type, ZLib.ISyncRPCSender rpcSender) : base(type)
		{
			proxiedType = type;
			sender = rpcSender;
		}


		public override IMessage Invoke(IMessage msg)
		{
			IMethodCallMessage call = (IMethodCallMessage) msg;
			IConstructionCallMessage construction = msg as IConstructionCallMessage;
			object[] args;
			string methodName;
			ZLib.RpcObject request;
			ZLib.RpcObject response;
			RemoteExceptions.RemoteCallException callException;
			object returnValue;
			IMessage result;

			if (construction != null)
			{
				result = EnterpriseServicesHelper.CreateConstructionReturnMessage(construction, (MarshalByRefObject) GetTransparentProxy());
				return result;
			}

			// The arguments are cloned so the request does not share the caller's message array.
			args = (object[]) call.Args.Clone();

			try
			{

				methodName = call.MethodName;

				request = CreateRpcObject(proxiedType, methodName, args);

				// здесь вызывается функция, которая читает данные из сокета и выполняет
				// синхронный вызов и возвращает результат.
				response = (ZLib.RpcObject) sender.SendSync(request);
				// A null reply means no answer came back; IsNoResponse tells this case apart from
				// a server-side error.
				if (response == null)
				{
					// если вылезли, значит невозможна связь с объектом
					// выбросим исключение тут, чтобы проперлось до уровня .NET и оттуда в мидлбар
					callException = new RemoteExceptions.RemoteCallException("Unable return a valid object from remote call of " + methodName);
					callException.MethodName = methodName;
					callException.IsNoResponse = true;
					throw callException;
				}
				if (response.ErrMessage != null)
				{
					// сервер не смог выполнить вызов
					callException = new RemoteExceptions.RemoteCallException(response.ErrMessage);
					callException.MethodName = methodName;
					throw callException;
				}
				returnValue = response.OutObject;
				// The reply's Args replace the local copy, so values set on the remote side come
				// back to the caller as out arguments.
				args = response.Args;

				result = new ReturnMessage(returnValue, args, args.Length, call.LogicalCallContext, call);
			}
			catch (TargetInvocationException invocationException)
			{
				// Only TargetInvocationException is caught, and its inner exception is returned as
				// the call's exception; a RemoteCallException is not caught and propagates out of
				// Invoke.
				result = new ReturnMessage(invocationException.InnerException, call);
				return result;
			}

			return result;
		}


		private ZLib.RpcObject CreateRpcObject(Type type, string methodName, object[] args)
		{
			ZLib.RpcObject rpc = new ZLib.RpcObject();
			// The assembly-qualified name carries the full type identity, including its assembly.
			rpc.ClassName = type.AssemblyQualifiedName;
			rpc.MethodName = methodName;
			rpc.Args = args;
			return rpc;
		}
	}
}
