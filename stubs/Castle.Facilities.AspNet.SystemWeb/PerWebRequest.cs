// Stand-in for Castle.Facilities.AspNet.SystemWeb (not served for Windsor 6): the LifestylePerWebRequest()
// registration, one instance per web request, released when the request ends.
using System;
using System.Web;
using Castle.MicroKernel.Context;
using Castle.MicroKernel.Lifestyle.Scoped;

namespace Castle.MicroKernel.Registration
{
    public static class PerWebRequestRegistration
    {
        public static ComponentRegistration<TService> LifestylePerWebRequest<TService>(this ComponentRegistration<TService> registration)
            where TService : class
        {
            return registration.LifeStyle.Scoped<Castle.Facilities.AspNet.SystemWeb.WebRequestScopeAccessor>();
        }
    }
}

namespace Castle.Facilities.AspNet.SystemWeb
{
    public class WebRequestScopeAccessor : IScopeAccessor
    {
        private static readonly object ScopeKey = new object();

        public ILifetimeScope GetScope(CreationContext context)
        {
            var items = HttpContext.Current.Items;
            var scope = items[ScopeKey] as ILifetimeScope;
            if (scope == null)
            {
                scope = new DefaultLifetimeScope();
                items[ScopeKey] = scope;
            }
            return scope;
        }

        internal static void EndScope(HttpContext context)
        {
            var scope = context.Items[ScopeKey] as ILifetimeScope;
            if (scope != null)
            {
                context.Items.Remove(ScopeKey);
                scope.Dispose();
            }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Releases the components of a web request when it ends (registered in Web.config)
    /// </summary>
    public class PerWebRequestLifestyleModule : IHttpModule
    {
        public void Init(HttpApplication context)
        {
            context.EndRequest += (sender, e) => WebRequestScopeAccessor.EndScope(((HttpApplication)sender).Context);
        }

        public void Dispose()
        {
        }
    }
}
