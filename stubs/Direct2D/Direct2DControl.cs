// Stand-in for the Direct2DControl of the Direct2D-in-WPF host: a WPF element that holds a Scene,
// keeps a back buffer (render target) of its own pixel size and lets the scene draw on it.
using System;
using System.Windows;
using System.Windows.Media;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;

namespace Direct2D
{
    /// <summary>
    /// WPF element that hosts a <see cref="Scene"/>. The stand-in renderer draws nothing, so the
    /// element shows nothing; the scene still gets its resources and frames as with the real host.
    /// </summary>
    public class Direct2DControl : FrameworkElement
    {
        private readonly D2DFactory m_Factory = new D2DFactory();
        private RenderTarget m_RenderTarget;
        private Scene m_Scene;
        private bool m_SceneLeft = false;

        public Direct2DControl()
        {
            m_RenderTarget = CreateBackBuffer();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// The scene drawn in this element. Setting it frees the resources of the previous scene and
        /// hands the factory and render target to the new one at once.
        /// </summary>
        public Scene Scene
        {
            get { return m_Scene; }
            set
            {
                if (ReferenceEquals(m_Scene, value))
                    return;

                if (m_Scene != null)
                    m_Scene.Detach();
                m_Scene = value;
                m_SceneLeft = false;
                if (m_Scene != null)
                    m_Scene.Attach(this, m_Factory, m_RenderTarget);
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Replaces the back buffer with a new one of the current size; the scene gets the new render
        /// target and is drawn again.
        /// </summary>
        public void ResetBackBuffer()
        {
            if (m_RenderTarget != null)
                m_RenderTarget.Dispose();
            m_RenderTarget = CreateBackBuffer();

            if (m_Scene != null && !m_Scene.IsDisposed && !m_SceneLeft)
            {
                m_Scene.Detach();
                m_Scene.Attach(this, m_Factory, m_RenderTarget);
            }
            InvalidateVisual();
        }

        /// <summary>Leaving the visual tree takes the resources from the scene.</summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (m_Scene != null && !m_Scene.IsDisposed && m_Scene.Detach())
                m_SceneLeft = true;
        }

        /// <summary>Coming back gives the scene a new back buffer and lets it rebuild.</summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!m_SceneLeft)
                return;

            m_SceneLeft = false;
            m_RenderTarget = CreateBackBuffer();
            if (!m_Scene.IsDisposed)
                m_Scene.Reenter(m_Factory, m_RenderTarget);
            InvalidateVisual();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            ResetBackBuffer();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (m_Scene != null)
                m_Scene.Render();
        }

        /// <summary>A surface has at least one pixel each way, also for an element of no size (e.g. collapsed).</summary>
        private RenderTarget CreateBackBuffer()
        {
            return new RenderTarget(new SizeU(Math.Max(1u, (uint)ActualWidth), Math.Max(1u, (uint)ActualHeight)));
        }
    }
}
