using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Brirotra.GraphView.Api;
using Brirotra.GraphView.Wpf.Internal.Extensions;
using Point = System.Windows.Point;
using Vector = System.Windows.Vector;

namespace Brirotra.GraphView.Wpf.Controls
{
	/// <summary>
	/// Base class for router controls.
	/// </summary>
	[TemplatePart(Name = PART_ContentContainer, Type = typeof(FrameworkElement))]
	public abstract class RouterControl : ContentControl
	{
		#region Private fields

		private GraphControl _graphView = null;
		private object _sourceConnectorKey = null;
		private object _targetConnectorKey = null;
		private Geometry _geometry = null;
		private Pen _transparentPen;
		private Pen _strokePen;

		#endregion

		#region Template parts

		const string PART_ContentContainer = "PART_ContentContainer";
		private FrameworkElement _container;

		#endregion // Template parts


		/// <summary>
		/// Identifies the <see cref="P:Connection" /> dependency property.
		/// </summary>
		public static readonly DependencyProperty ConnectionProperty =
			DependencyProperty.Register(nameof(Connection), typeof(IConnectionViewModel), typeof(RouterControl), new FrameworkPropertyMetadata(null, OnConnectionChanged));

		/// <summary>
		/// Identifies the <see cref="P:Stroke" /> dependency property.
		/// </summary>
		public static readonly DependencyProperty StrokeProperty =
			DependencyProperty.Register(nameof(Stroke), typeof(Brush), typeof(RouterControl), new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.AffectsRender, OnStrokeChanged));

		/// <summary>
		/// Identifies the <see cref="P:StrokeDashArray" /> dependency property.
		/// </summary>
		public static readonly DependencyProperty StrokeDashArrayProperty =
			DependencyProperty.Register(nameof(StrokeDashArray), typeof(DoubleCollection), typeof(RouterControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnStrokeChanged));

		/// <summary>
		/// Identifies the <see cref="P:StrokeDashCap" /> dependency property.
		/// </summary>
		public static readonly DependencyProperty StrokeDashCapProperty =
			DependencyProperty.Register(nameof(StrokeDashCap), typeof(PenLineCap), typeof(RouterControl), new FrameworkPropertyMetadata(PenLineCap.Round, FrameworkPropertyMetadataOptions.AffectsRender, OnStrokeChanged));

		/// <summary>
		/// Identifies the <see cref="P:StrokeDashOffset" /> dependency property.
		/// </summary>
		public static readonly DependencyProperty StrokeDashOffsetProperty =
			DependencyProperty.Register(nameof(StrokeDashOffset), typeof(double), typeof(RouterControl), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender, OnStrokeChanged));

		/// <summary>
		/// Identifies the <see cref="P:StrokeEndLineCap" /> dependency property.
		/// </summary>
		public static readonly DependencyProperty StrokeEndLineCapProperty =
			DependencyProperty.Register(nameof(StrokeEndLineCap), typeof(PenLineCap), typeof(RouterControl), new FrameworkPropertyMetadata(PenLineCap.Round, FrameworkPropertyMetadataOptions.AffectsRender, OnStrokeChanged));

		/// <summary>
		/// Identifies the <see cref="P:StrokeLineJoin" /> dependency property.
		/// </summary>
		public static readonly DependencyProperty StrokeLineJoinProperty =
			DependencyProperty.Register(nameof(StrokeLineJoin), typeof(PenLineJoin), typeof(RouterControl), new FrameworkPropertyMetadata(PenLineJoin.Miter, FrameworkPropertyMetadataOptions.AffectsRender, OnStrokeChanged));

		/// <summary>
		/// Identifies the <see cref="P:StrokeMiterLimit" /> dependency property.
		/// </summary>
		public static readonly DependencyProperty StrokeMiterLimitProperty =
			DependencyProperty.Register(nameof(StrokeMiterLimit), typeof(double), typeof(RouterControl), new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.AffectsRender, OnStrokeChanged));

		/// <summary>
		/// Identifies the <see cref="P:StrokeStartLineCap" /> dependency property.
		/// </summary>
		public static readonly DependencyProperty StrokeStartLineCapProperty =
			DependencyProperty.Register(nameof(StrokeStartLineCap), typeof(PenLineCap), typeof(RouterControl), new FrameworkPropertyMetadata(PenLineCap.Round, FrameworkPropertyMetadataOptions.AffectsRender, OnStrokeChanged));

		/// <summary>
		/// Identifies the <see cref="P:StrokeThickness" /> dependency property.
		/// </summary>
		public static readonly DependencyProperty StrokeThicknessProperty =
			DependencyProperty.Register(nameof(StrokeThickness), typeof(double), typeof(RouterControl), new FrameworkPropertyMetadata(2d, FrameworkPropertyMetadataOptions.AffectsRender, OnStrokeChanged));

		/// <summary>
		/// Identifies the <see cref="P:HitMargin" /> dependency property.
		/// </summary>
		public static readonly DependencyProperty HitMarginProperty =
			DependencyProperty.Register(nameof(HitMargin), typeof(double), typeof(RouterControl), new FrameworkPropertyMetadata(8d, OnHitMarginPropertyChanged));

		static RouterControl()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(RouterControl), new FrameworkPropertyMetadata(typeof(RouterControl)));
		}

		/// <summary>
		/// Gets or sets the source and target of the connection. (Xaml)
		/// </summary>
		public IConnectionViewModel Connection
		{
			get { return (IConnectionViewModel)GetValue(ConnectionProperty); }
			set { SetValue(ConnectionProperty, value); }
		}

		/// <summary>
		/// Specifies the characteristics of a pen used to outline (stroke) shapes.
		/// </summary>
		public Brush Stroke
		{
			get { return (Brush)GetValue(StrokeProperty); }
			set { SetValue(StrokeProperty, value); }
		}

		/// <summary>
		/// Gets or sets a collection of Double values that indicates the pattern of dashes and gaps that is used to outline shapes.
		/// </summary>
		public DoubleCollection StrokeDashArray
		{
			get { return (DoubleCollection)GetValue(StrokeDashArrayProperty); }
			set { SetValue(StrokeDashArrayProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value that specifies how the ends of each dash are drawn.
		/// </summary>
		public PenLineCap StrokeDashCap
		{
			get { return (PenLineCap)GetValue(StrokeDashCapProperty); }
			set { SetValue(StrokeDashCapProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value that specifies the distance within the dash pattern at which a dash begins.
		/// </summary>
		public double StrokeDashOffset
		{
			get { return (double)GetValue(StrokeDashOffsetProperty); }
			set { SetValue(StrokeDashOffsetProperty, value); }
		}

		/// <summary>
		/// Gets or sets a PenLineCap enumeration value that describes the shape at the end of a line.
		/// </summary>
		public PenLineCap StrokeEndLineCap
		{
			get { return (PenLineCap)GetValue(StrokeEndLineCapProperty); }
			set { SetValue(StrokeEndLineCapProperty, value); }
		}

		/// <summary>
		/// Gets or sets a PenLineJoin enumeration value that specifies the type of join that is used at the vertices of a Shape.
		/// </summary>
		public PenLineJoin StrokeLineJoin
		{
			get { return (PenLineJoin)GetValue(StrokeLineJoinProperty); }
			set { SetValue(StrokeLineJoinProperty, value); }
		}

		/// <summary>
		/// Gets or sets a limit on the ratio of the miter length to half the StrokeThickness of a Shape element.
		/// </summary>
		public double StrokeMiterLimit
		{
			get { return (double)GetValue(StrokeMiterLimitProperty); }
			set { SetValue(StrokeMiterLimitProperty, value); }
		}

		/// <summary>
		/// Gets or sets a PenLineCap enumeration value that describes the shape at the start of a line.
		/// </summary>
		public PenLineCap StrokeStartLineCap
		{
			get { return (PenLineCap)GetValue(StrokeStartLineCapProperty); }
			set { SetValue(StrokeStartLineCapProperty, value); }
		}

		/// <summary>
		/// Gets or sets the width of the Shape outline.
		/// </summary>
		public double StrokeThickness
		{
			get { return (double)GetValue(StrokeThicknessProperty); }
			set { SetValue(StrokeThicknessProperty, value); }
		}

		/// <summary>
		/// Gets or sets the distance that the pointer may move away from the line while still registering as passing over
		/// the line.
		/// </summary>
		public double HitMargin
		{
			get { return (double)GetValue(HitMarginProperty); }
			set { SetValue(HitMarginProperty, value); }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RouterControl" /> class.
		/// </summary>
		protected RouterControl()
		{
			// The hit pen is built here because HitMargin's change callback does not run for the
			// default value, so without this the hover area would be missing until HitMargin is
			// set.
			_transparentPen = new Pen(Brushes.Transparent, HitMargin);
			_transparentPen.Freeze();
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Loaded can fire again after Unloaded or after Init already ran from a Connection
			// change, so earlier subscriptions are dropped first to avoid subscribing twice.
			Deinit();
			Init();
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			Deinit();
		}

		private void Init()
		{
			// The graph control is looked up from the visual tree, so before the control is loaded
			// nothing is subscribed; OnLoaded repeats the lookup.
			_graphView = this.TryFindParent<GraphControl>();
			// Both a graph control and a connection are needed; if either is missing, the
			// connector points and directions stay null and nothing is drawn.
			if (_graphView is not null && Connection is {} connection)
			{
				SubscribeSourceConnectorKey(_graphView, connection);
				SubscribeTargetConnectorKey(_graphView, connection);

				SetSourceDirection(connection);
				SetTargetDirection(connection);
			}
		}

		private void Deinit()
		{
			if (_graphView is not null)
			{
				UnsubscribeSourceConnectorKey(_graphView);
				UnsubscribeTargetConnectorKey(_graphView);

				ClearSourceDirection();
				ClearTargetDirection();
			}

			// The graph control is always forgotten, even when none was found, so a later Init
			// starts from a fresh lookup.
			_graphView = null;
		}

		private static void OnConnectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is RouterControl control)
			{
				if (e.OldValue is IConnectionViewModel oldConnection)
				{
					// The old connection's handler is removed before the new one is added, so a
					// control never listens to two connections at once.
					oldConnection.PropertyChanged -= control.OnConnectionPropertyChanged;
					control.Deinit();
				}

				if (e.NewValue is IConnectionViewModel newConnection)
				{
					newConnection.PropertyChanged += control.OnConnectionPropertyChanged;
					control.Init();
				}
			}
		}

		private void OnConnectionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Changes are ignored until Init has found a graph control; the next Init reads every
			// key and direction again anyway.
			if(_graphView is {} graphView && Connection is {} connection)
			{
				if(e.PropertyName == nameof(Connection.SourceConnectorKey))
				{
					// Unsubscribe relies on the stored key, not the connection's current key,
					// because the connection already holds the new value at this point.
					UnsubscribeSourceConnectorKey(graphView);
					SubscribeSourceConnectorKey(graphView, connection);
				}
				if(e.PropertyName == nameof(Connection.TargetConnectorKey))
				{
					UnsubscribeTargetConnectorKey(graphView);
					SubscribeTargetConnectorKey(graphView, connection);
				}

				if(e.PropertyName == nameof(Connection.SourceDirection))
				{
					SetSourceDirection(connection);
				}
				if(e.PropertyName == nameof(Connection.TargetDirection))
				{
					SetTargetDirection(connection);
				}
			}
		}

		private void SubscribeSourceConnectorKey(GraphControl graphControl, IConnectionViewModel connection)
		{
			// The key is stored even when it is null, so a later unsubscribe unregisters exactly
			// what was registered here and skips the manager when nothing was.
			_sourceConnectorKey = connection.SourceConnectorKey;
			if (_sourceConnectorKey is {} sourceKey)
			{
				// The manager's return value sets the starting point, so the line can draw before
				// the first change notification arrives.
				SourceConnectorPoint = graphControl.ConnectorManager.SubscribeToConnectorPointChanged(sourceKey, OnSourceConnectorPointChanged);
			}
		}

		private void UnsubscribeSourceConnectorKey(GraphControl graphControl)
		{
			if (_sourceConnectorKey is {} sourceKey)
			{
				graphControl.ConnectorManager.UnsubscribeFromConnectorPointChanged(sourceKey, OnSourceConnectorPointChanged);
				_sourceConnectorKey = null;
			}

			// The point is cleared even with no key, so the geometry is dropped and the line
			// disappears until the new key supplies a point.
			SourceConnectorPoint = null;
		}

		private void SubscribeTargetConnectorKey(GraphControl graphControl, IConnectionViewModel connection)
		{
			_targetConnectorKey = connection.TargetConnectorKey;
			if (_targetConnectorKey is {} targetKey)
			{
				TargetConnectorPoint = graphControl.ConnectorManager.SubscribeToConnectorPointChanged(targetKey, OnTargetConnectorPointChanged);
			}
		}

		private void UnsubscribeTargetConnectorKey(GraphControl graphControl)
		{
			if (_targetConnectorKey is {} targetKey)
			{
				graphControl.ConnectorManager.UnsubscribeFromConnectorPointChanged(targetKey, OnTargetConnectorPointChanged);
				_targetConnectorKey = null;
			}

			TargetConnectorPoint = null;
		}

		private void OnTargetConnectorPointChanged(Point point)
		{
			TargetConnectorPoint = point;
		}

		private void OnSourceConnectorPointChanged(Point point)
		{
			SourceConnectorPoint = point;
		}

		private void SetSourceDirection(IConnectionViewModel connection)
		{
			// Copied into a WPF Vector so that the null check in EnsureGeometry can tell
			// directions that were set from cleared ones.
			SourceDirection = new Vector(connection.SourceDirection.X, connection.SourceDirection.Y);
		}

		private void ClearSourceDirection()
		{
			SourceDirection = null;
		}

		private void SetTargetDirection(IConnectionViewModel connection)
		{
			TargetDirection = new Vector(connection.TargetDirection.X, connection.TargetDirection.Y);
		}

		private void ClearTargetDirection()
		{
			TargetDirection = null;
		}

		private static void OnStrokeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is RouterControl control)
			{
				// The pen is rebuilt only when a stroke property changes; before any of them
				// changes, _strokePen stays null and only the hit-area pen is drawn.
				var pen =
					new Pen(control.Stroke, control.StrokeThickness)
						{
							DashStyle = new DashStyle(control.StrokeDashArray, control.StrokeDashOffset),
							DashCap = control.StrokeDashCap,
							EndLineCap = control.StrokeEndLineCap,
							LineJoin = control.StrokeLineJoin,
							MiterLimit = control.StrokeMiterLimit,
							StartLineCap = control.StrokeStartLineCap,
						};
				// The pen is frozen so the render thread can use it without change tracking, and
				// any edit means a new pen.
				pen.Freeze();
				control._strokePen = pen;
			}
		}

		private static void OnHitMarginPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is RouterControl control)
			{
				// The hit pen's thickness is HitMargin, so it reaches HitMargin / 2 on either side
				// of the line; for example, the default 8 covers 4 units each way.
				var pen = new Pen(Brushes.Transparent, control.HitMargin);
				pen.Freeze();
				control._transparentPen = pen;
			}
		}

		/// <inheritdoc />
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// Get the container
			_container = Template.FindName(PART_ContentContainer, this) as FrameworkElement;
		}

		/// <summary>
		/// When implemeneted in the derived class, create geometry for outline based on router implmentation.
		/// This will only be called when all of <see cref="SourceConnectorPoint" />, <see cref="TargetConnectorPoint" />,
		/// <see cref="SourceDirection" /> and <see cref="TargetDirection" /> are not null.
		/// </summary>
		/// <param name="startPoint">Start point.</param>
		/// <param name="endPoint">End point.</param>
		/// <param name="startDirection">Start point direction.</param>
		/// <param name="endDirection">End point direction.</param>
		protected abstract Geometry CreateGeometry(Point startPoint, Point endPoint, Vector startDirection, Vector endDirection);

		/// <summary>
		/// Invalidates the geometry created by <see cref="CreateGeometry" /> and forces re-evaluation.
		/// </summary>
		protected virtual void InvalidateGeometry()
		{
			// Clearing the cache alone does not redraw the line; InvalidateVisual makes OnRender
			// run and call EnsureGeometry.
			_geometry = null;
			InvalidateVisual();
		}

		private Geometry EnsureGeometry()
		{
			// The geometry is cached until one of the four inputs changes; while any input is
			// null, nothing is built and null is returned.
			if (_geometry is null && SourceConnectorPoint is {} sourcePoint && TargetConnectorPoint is {} targetPoint && SourceDirection is {} sourceDirection && TargetDirection is {} targetDirection)
			{
				_geometry = CreateGeometry(sourcePoint, targetPoint, sourceDirection, targetDirection).Frozen<Geometry>();

				// Move container
				if (_container is {} container)
				{
					// The label container is centred on the geometry's bounding box; for a line
					// from (0,0) to (100,40), that centre is (50,20).
					Canvas.SetLeft(container, _geometry.Bounds.X + _geometry.Bounds.Width * .5);
					Canvas.SetTop(container, _geometry.Bounds.Y + _geometry.Bounds.Height * .5);
				}
			}

			return _geometry;
		}

		/// <inheritdoc />
		protected override void OnRender(DrawingContext drawingContext)
		{
			var geometry = EnsureGeometry();
			if (geometry is not null)
			{
				drawingContext.DrawGeometry(null, _strokePen, geometry);
				// The transparent pen comes second and is wider, so the pointer hit-tests against
				// a thicker band than the visible stroke without changing how the line looks.
				drawingContext.DrawGeometry(null, _transparentPen, geometry);
			}
		}

		internal static readonly DependencyProperty SourceConnectorPointProperty =
			DependencyProperty.Register(nameof(SourceConnectorPoint), typeof(Point?), typeof(RouterControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnInternalConnectorsChanged));

		internal Point? SourceConnectorPoint
		{
			get => (Point?)GetValue(SourceConnectorPointProperty);
			set => SetValue(SourceConnectorPointProperty, value);
		}

		internal static readonly DependencyProperty TargetConnectorPointProperty =
			DependencyProperty.Register(nameof(TargetConnectorPoint), typeof(Point?), typeof(RouterControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnInternalConnectorsChanged));

		internal Point? TargetConnectorPoint
		{
			get => (Point?)GetValue(TargetConnectorPointProperty);
			set => SetValue(TargetConnectorPointProperty, value);
		}

		internal static readonly DependencyProperty SourceDirectionProperty =
			DependencyProperty.Register(nameof(SourceDirection), typeof(Vector?), typeof(RouterControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnInternalConnectorsChanged));

		internal Vector? SourceDirection
		{
			get => (Vector?)GetValue(SourceDirectionProperty);
			set => SetValue(SourceDirectionProperty, value);
		}

		internal static readonly DependencyProperty TargetDirectionProperty =
			DependencyProperty.Register(nameof(TargetDirection), typeof(Vector?), typeof(RouterControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnInternalConnectorsChanged));

		internal Vector? TargetDirection
		{
			get => (Vector?)GetValue(TargetDirectionProperty);
			set => SetValue(TargetDirectionProperty, value);
		}

		private static void OnInternalConnectorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is RouterControl control)
			{
				// Any change to a point or direction clears the cached geometry, so the next
				// render builds it again.
				control.InvalidateGeometry();
			}
		}
	}
}
