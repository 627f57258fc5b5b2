// Stand-in for the Scene base class of the Direct2D-in-WPF host: a scene owns the drawing code and
// gets the factory and render target from the Direct2DControl it is placed in.
using System;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;

namespace Direct2D
{
    /// <summary>
    /// Base class for content drawn in a <see cref="Direct2DControl"/>. The host hands over the
    /// factory and render target, calls <see cref="OnRender"/> while the scene is dirty, and takes
    /// the resources back when its back buffer is replaced, when it is unloaded, or when the scene
    /// is disposed.
    /// </summary>
    public abstract class Scene : IDisposable
    {
        private D2DFactory m_Factory;
        private RenderTarget m_RenderTarget;
        private Direct2DControl m_Host;

        #region Properties
        /// <summary>Factory of the host; null while the scene has no resources.</summary>
        public D2DFactory Factory
        {
            get { return m_Factory; }
        }

        /// <summary>Render target of the host; null while the scene has no resources.</summary>
        public RenderTarget RenderTarget
        {
            get { return m_RenderTarget; }
        }

        /// <summary>True when the content has changed and the next frame must be drawn.</summary>
        public bool IsDirty { get; set; }

        public bool IsDisposed { get; private set; }
        #endregion Properties

        #region Virtuals
        /// <summary>Draws one frame on <see cref="RenderTarget"/>.</summary>
        protected abstract void OnRender();

        /// <summary>Called after the factory and render target have been handed over.</summary>
        protected virtual void OnCreateResources() { }

        /// <summary>Called before the factory and render target are taken away.</summary>
        protected virtual void OnFreeResources() { }

        /// <summary>
        /// Called when the host enters the scene mode again (it is loaded again) after it was left
        /// while the scene still had resources; the scene must rebuild what it had made on the old
        /// render target.
        /// </summary>
        protected virtual void OnUnexpectedFreeRessources() { }
        #endregion Virtuals

        #region Methods
        /// <summary>Marks the scene dirty and asks the host to draw it.</summary>
        public void SetDirtyAndRedraw()
        {
            IsDirty = true;
            Direct2DControl host = m_Host;
            if (host != null)
                host.Dispatcher.BeginInvoke(new Action(host.InvalidateVisual));
        }

        internal void Attach(Direct2DControl host, D2DFactory factory, RenderTarget renderTarget)
        {
            m_Host = host;
            m_Factory = factory;
            m_RenderTarget = renderTarget;
            OnCreateResources();
            IsDirty = true;
        }

        /// <summary>Frees the resources; returns false when the scene had none.</summary>
        internal bool Detach()
        {
            if (m_RenderTarget == null)
                return false;

            OnFreeResources();
            m_Factory = null;
            m_RenderTarget = null;
            return true;
        }

        internal void Reenter(D2DFactory factory, RenderTarget renderTarget)
        {
            Attach(m_Host, factory, renderTarget);
            OnUnexpectedFreeRessources();
        }

        /// <summary>Draws the frame if the scene is dirty and has a render target.</summary>
        internal void Render()
        {
            if (IsDisposed || !IsDirty || m_RenderTarget == null)
                return;

            IsDirty = false;
            OnRender();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            if (disposing)
                Detach();
            IsDisposed = true;
        }
        #endregion Methods
    }
}
