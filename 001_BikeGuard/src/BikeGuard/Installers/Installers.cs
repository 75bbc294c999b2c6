/*
 * Wires Castle Windsor into ASP.NET MVC. The controller factory asks the container for each
 * controller and hands it back when MVC is done with it, and the installer registers services and
 * controllers. Install must run while HttpContext.Current is available, because the site root path
 * is read once there and captured by the image service factories. Controllers are registered per
 * web request, and the factory's Resolve and Release calls pair up with that lifestyle.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

using Castle.Windsor;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using System.Reflection;

namespace BikeGuard
{
    namespace Installers
    {
        /// <summary>
        /// Controllers and their dependencies come from the Windsor container passed in here.
        /// </summary>
        public class CastleControllerFactory : DefaultControllerFactory
        {
            public IWindsorContainer Container { get; protected set; }

            public CastleControllerFactory(IWindsorContainer container)
            {
                // A factory without a container could resolve nothing, so construction fails at
                // once rather than on the first request.
                if (container == null)
                {
                    throw new ArgumentNullException("container");
                }
                Container = container;
            }

            protected override IController GetControllerInstance(RequestContext requestContext, Type controllerType)
            {
                // MVC passes a null type when no controller matches the route, so this becomes an
                // HTTP 404 rather than a resolution error.
                if (controllerType == null)
                {
                    throw new System.Web.HttpException(404, "Not Found");
                }

                if (!typeof(IController).IsAssignableFrom(controllerType))
                {
                    throw new ArgumentException("DefaultControllerFactory: Type does not subclass ControllerBase", "controllerType");
                }

                // The type must already be registered in the container; Install below registers
                // only the classes whose direct base is SecureController or BaseController.
                return Container.Resolve(controllerType) as IController;
            }

            public override void ReleaseController(IController controller)
            {
                // Disposes the controller first, then releases it so the container can drop its
                // tracking of the instance.
                var disposable = controller as IDisposable;
                if (disposable != null) disposable.Dispose();

                Container.Release(controller);
            }
        }


        /// <summary>
        /// WebInstaller for IoC
        /// https://github.com/castleproject/Windsor/blob/master/docs/mvc-tutorial-intro.md
        /// </summary>
        public class WebInstaller : IWindsorInstaller
        {
            public void Install(IWindsorContainer container, IConfigurationStore store)
            {
                // Resolved once at install time; every ImageFileService and ImageManager later
                // built by the factory lambdas reuses this same root path.
                String documentRoot = HttpContext.Current.Server.MapPath("~/");

                container.Register(
                    Classes.FromAssemblyContaining<Services.ModelServiceBase>()
                        .BasedOn<Services.ModelServiceBase>()
                    .LifestyleTransient(),


                    Component.For<Core.IMailSettings>()
                        .ImplementedBy<Core.MailSettings>()
                        .LifestyleSingleton(),

                    Component.For<Core.IMailer>()
                        .ImplementedBy<Core.Mailer>()
                        .LifestyleTransient(),

                    Component.For<BikeGuard.Core.Security.IPasswordGenerator>()
                        .ImplementedBy<BikeGuard.Core.Security.PasswordGenerator>()
                        .LifestyleSingleton(),

                    Component.For<BikeGuard.Core.Security.IPasswordAdvisor>()
                        .ImplementedBy<BikeGuard.Core.Security.PasswordAdvisor>()
                        .LifestyleSingleton(),

                    Component.For<Core.IImageHasher>()
                        .ImplementedBy<Core.ImageHasher>()
                        .LifestyleTransient(),

                    Component.For<Core.IImageFileService>()
                        .UsingFactoryMethod<Core.ImageFileService>(sc => new Core.ImageFileService(documentRoot), false)
                        .LifestyleTransient(),

                    Component.For<Core.IImageManager>()
                        .UsingFactoryMethod<Core.ImageManager>(sc => new Core.ImageManager(documentRoot, sc.Resolve<Core.IImageHasher>(), sc.Resolve<Core.IImageFileService>()), false)
                        .LifestyleTransient()
                );


                // Matches only the exact base type, so a controller that inherits SecureController
                // through an intermediate class is not picked up by this query.
                var secureControllers = Assembly.GetExecutingAssembly().GetTypes().Where(x => x.BaseType == typeof(Controllers.SecureController)).ToList();

                foreach (var sc in secureControllers)
                {
                    container.Register(Component.For(sc).LifestylePerWebRequest());
                }

                var baseControllers = Assembly.GetExecutingAssembly().GetTypes().Where(x => x.BaseType == typeof(Controllers.BaseController)).ToList();

                foreach (var sc in baseControllers)
                {
                    container.Register(Component.For(sc).LifestylePerWebRequest());
                }
            }
        }
    }
}
