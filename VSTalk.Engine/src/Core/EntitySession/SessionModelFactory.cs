/*
 * Builds a SessionModel and attaches it to the persistent model's removal notifications before
 * returning it.
 */
using VSTalk.Engine.Core.Context;

namespace VSTalk.Engine.Core.EntitySession
{
    public class SessionModelFactory : ISessionModelFactory
    {
        public ISessionModel Create(IModelContext persistentModel)
        {
            var model = new SessionModel();
            model.Initialize(persistentModel);
            return model;
        }
    }
}
