using Microsoft.Extensions.Hosting;
using QuaraNo.Cms.Common;

namespace QuaraNo.Cms.Threading
{
    /// <summary>
    /// Runs a piece of work again and again on a background thread, with a pause between runs,
    /// until the application stops. Starts nothing where the application allows no threads.
    /// </summary>
    public class UpdateHandlerThread
    {
        private readonly CmsApplicationInfo _applicationInfo;
        private readonly IHostApplicationLifetime _lifetime;

        public UpdateHandlerThread(CmsApplicationInfo applicationInfo, IHostApplicationLifetime lifetime)
        {
            _applicationInfo = applicationInfo;
            _lifetime = lifetime;
        }

        public bool Start(string name, TimeSpan interval, Action work)
        {
            if (!_applicationInfo.AllowThreads)
                return false;
            var stopping = _lifetime.ApplicationStopping;
            var thread = new Thread(() =>
            {
                while (!stopping.IsCancellationRequested)
                {
                    work();
                    stopping.WaitHandle.WaitOne(interval);
                }
            })
            { IsBackground = true, Name = name };
            thread.Start();
            return true;
        }
    }
}
