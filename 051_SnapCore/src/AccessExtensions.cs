/*
 * Starts an access method only while the application is both active and visible. Otherwise it
 * stops the method and hands its type to ISnapAccessDelegate through
 * RegisterAccessMethodStartWhileDeactivated.
 */
namespace Snap.Core
{
    public class SpeakableFeedbackText : Briteza.Tts.SpeakableText
    {
        public SpeakableFeedbackText(string text, string locale)
            : base(text, locale, new System.Nullable<long>())
        {
        }
    }

    public static class AccessMethodExtensions
    {
         public static void TryStart(this Briteza.Access.IAccessMethod accessMethod)
         {
             var appEventService = Snap.Core.Ioc.CoreIoc.Provider.Resolve<Snap.Core.Services.IApplicationEventService>();
             var isApplicationActive = appEventService.Active;

             var isApplicationVisibile = true;

             // The visibility service is optional. When none is registered the app counts as
             // visible, so only the active flag decides.
             if (Snap.Core.Ioc.CoreIoc.Provider.TryResolve(out Snap.Core.Services.IApplicationVisibilityService appVisbilityService)) {
                 isApplicationVisibile = appVisbilityService.Visible;
             }
 
             if (!isApplicationActive || !isApplicationVisibile) {
                 accessMethod.Stop();
                 Snap.Core.Ioc.CoreIoc.Provider.Resolve<Snap.Core.ISnapAccessDelegate>().RegisterAccessMethodStartWhileDeactivated(accessMethod.Type);
                 return;
             }
 
             accessMethod.Start();
         }
    }
}
