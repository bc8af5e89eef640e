/*
 * Keeps the singleton print-preview state: which document in Documents is selected, which of its
 * doc elements is selected, and the Scene built to show them. Setting CurrentDocument makes that
 * document PrintDocument.Current and resets CurrentDocElement. The change callback for
 * CurrentDocElement then rebuilds the scene through UpdateScene. UpdateScene lays out the entities
 * of every doc element on the current element's sheet, one element per paper zone. For recto-verso
 * documents it also adds their back faces, then assigns the result to Scene, which raises
 * SceneChanged and asks PrintDocument.Current to refresh its preview. Each change raises the
 * matching CLR event before its follow-up work.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using PelbeTro.Design;
using PelbeTro.Project;
using PelbeTro.Utilities;

namespace PelbeTro.Print.Core
{
    public class DocumentManager : DependencyObject
    {
        /// <summary>
        /// Creates the instance on first access. The constructor itself stores it in _current, so
        /// the assignment here stores the same object.
        /// </summary>
        public static DocumentManager Current
        {
            get
            {
                if (_current == null)
                    _current = new DocumentManager();
                return _current;
            }
        }

        private PrintDocumentCollection _documents = new PrintDocumentCollection();
        public PrintDocumentCollection Documents
        {
            get { return _documents; }
        }

        /// <summary>
        /// Index into Documents; the default -1 means no document is selected.
        /// </summary>
        public static readonly DependencyProperty CurrentDocumentProperty =
            DependencyProperty.Register("CurrentDocument", typeof(int), typeof(DocumentManager), 
                new UIPropertyMetadata(-1, new PropertyChangedCallback(OnCurrentDocumentChanged)));

        public static readonly RoutedEvent CurrentDocumentChangedEvent =
            EventManager.RegisterRoutedEvent("CurrentDocumentChanged", RoutingStrategy.Bubble, 
                typeof(RoutedPropertyChangedEventHandler<int>), typeof(DocumentManager));
        public event EventHandler CurrentDocumentChanged;

        public int CurrentDocument
        {
            get { return (int)GetValue(CurrentDocumentProperty); }
            set { SetValue(CurrentDocumentProperty, value); }
        }

        private static void OnCurrentDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DocumentManager)d).OnCurrentDocumentChanged((int)e.OldValue, (int)e.NewValue);
        }

        /// <summary>
        /// Only a non-negative index below Documents.Count takes effect. The count is checked
        /// against Current.CurrentDocument, which for the singleton already holds newValue when WPF
        /// runs this callback. Other values, including -1, leave PrintDocument.Current unchanged
        /// and raise nothing.
        /// </summary>
        protected virtual void OnCurrentDocumentChanged(int oldValue, int newValue)
        {
            if (newValue >= 0 && _documents.Count > Current.CurrentDocument)
            {
                PrintDocument.Current = _documents[newValue];
                if (CurrentDocumentChanged != null)
                    CurrentDocumentChanged(this, new EventArgs());

                // A dependency property only calls back on a real change, so passing through -1
                // makes the element callback fire and rebuild the scene even when
                // CurrentDocElement was already 0. The -1 step itself runs UpdateScene, which only
                // empties the old scene.
                CurrentDocElement = -1;
                CurrentDocElement = 0;
            }
        }

        /// <summary>
        /// Index into PrintDocument.Current.DocElements; -1 means none.
        /// </summary>
        public static readonly DependencyProperty CurrentDocElementProperty =
            DependencyProperty.Register("CurrentDocElement", typeof(int), typeof(DocumentManager), 
                new UIPropertyMetadata(-1, new PropertyChangedCallback(OnCurrentDocElementChanged)));

        public static readonly RoutedEvent CurrentDocElementChangedEvent =
            EventManager.RegisterRoutedEvent("CurrentDocElementChanged", RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<int>), typeof(DocumentManager));
        public event EventHandler CurrentDocElementChanged;

        public int CurrentDocElement
        {
            get { return (int)GetValue(CurrentDocElementProperty); }
            set { SetValue(CurrentDocElementProperty, value); }
        }

        private static void OnCurrentDocElementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DocumentManager)d).OnCurrentDocElementChanged((int)e.OldValue, (int)e.NewValue);
        }

        /// <summary>
        /// Every change, -1 included, rebuilds the scene.
        /// </summary>
        protected virtual void OnCurrentDocElementChanged(int oldValue, int newValue)
        {
            if (CurrentDocElementChanged != null)
                CurrentDocElementChanged(this, new EventArgs());

            UpdateScene();
        }

        public Scene Scene
        {
            get { return (Scene)GetValue(SceneProperty); }
            set { SetValue(SceneProperty, value); }
        }

        public static readonly DependencyProperty SceneProperty =
            DependencyProperty.Register("Scene", typeof(Scene), typeof(DocumentManager), 
                new UIPropertyMetadata(null, new PropertyChangedCallback(OnSceneChanged)));

        public static readonly RoutedEvent SceneChangedEvent =
            EventManager.RegisterRoutedEvent("SceneChanged", RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<Scene>), typeof(DocumentManager));
        public event EventHandler SceneChanged;

        private static void OnSceneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DocumentManager)d).OnSceneChanged((Scene)e.OldValue, (Scene)e.NewValue);
        }

        /// <summary>
        /// Called whenever Scene receives a new object. UpdateScene always assigns a freshly built
        /// PrintScene, so each successful rebuild ends here.
        /// </summary>
        protected virtual void OnSceneChanged(Scene oldValue, Scene newValue)
        {
            if (SceneChanged != null)
                SceneChanged(this, new EventArgs());

            PrintDocument.Current.UpdatePreview(CurrentDocElement);
        }

        private static DocumentManager _current = null;

        /// <summary>
        /// A second instance throws. A directly constructed instance becomes the one that Current
        /// returns.
        /// </summary>
        public DocumentManager()
        {
            if (_current != null)
                throw new System.InvalidOperationException("DocumentManager is a singleton.");

            _current = this;
        }

        private void UpdateScene()
        {
            // The old scene's entities are flagged ClipToBounds and detached before the same
            // entity objects are re-added to the new scene below.
            if (Scene.Current != null)
            {
                foreach (Entity entity in Scene.Current.Children)
                    entity.ClipToBounds = true;

                Scene.Current.Children.Clear();
            }

            // If there is nothing to show, the scene stays emptied and Scene is not reassigned.
            if (CurrentDocElement >= 0 && 
                PrintDocument.Current != null && PrintDocument.Current.DocElements.Count > CurrentDocElement &&
                PrintDocument.Current.DocElements[CurrentDocElement].Entities.Count > 0)
            {
                #region Génération de la scene

                PrintScene result = new PrintScene();

                if (Scene.Current != null)
                {
                    // Animations are handed over to the new scene and dropped from the old one.
                    result.Animations = Scene.Current.Animations;
                    Scene.Current.Animations = null;
                }

                result.Width = result.Height = 0;

                double gap = 30;
                // These track the smallest zone position seen; -1 marks them as unset.
                double translationX = -1, translationY = -1;

                double posX = 0;
                double posY = 0;

                Point point = new Point();

                // Rounds down to the first doc element of the sheet holding the current one, one
                // element per paper zone. For example, with 2 zones and CurrentDocElement 5, 5 / 2
                // * 2 gives 4, so elements 4 and 5 go to zones 0 and 1. A paper with no zones
                // makes this integer division throw DivideByZeroException.
                int startDocElementIndex = CurrentDocElement / PrintDocument.Current.Paper.Zones.Count * PrintDocument.Current.Paper.Zones.Count;

                for (int paperZoneIndex = startDocElementIndex; paperZoneIndex < startDocElementIndex + PrintDocument.Current.Paper.Zones.Count; paperZoneIndex++)
                {
                    Zone zone = PrintDocument.Current.Paper.Zones[paperZoneIndex - startDocElementIndex];
                    int foldIndex = 0;

                    point = zone.Positions[0];
                    // Zone positions are in centimetres and are converted to idu scene units.
                    posX = point.X * Unit.Convert("cm", "idu");
                    posY = point.Y * Unit.Convert("cm", "idu");

                    translationX = (translationX < 0 || translationX > posX) ? posX : translationX;
                    translationY = (translationY < 0 || translationY > posY) ? posY : translationY;

                    Entity fold = null;
                    // Each fold of the zone takes the next entity of the doc element, laid out one
                    // after another with a 30-unit gap. A partial last sheet stops at the end of
                    // DocElements.
                    foreach (double curr in zone.Element.Folds)
                    {
                        if (paperZoneIndex >= PrintDocument.Current.DocElements.Count)
                            break;
                        fold = PrintDocument.Current.DocElements[paperZoneIndex].Entities[foldIndex] as Entity;
                        foldIndex++;

                        // Position is the entity centre, hence the half-size offset from the
                        // top-left corner posX, posY.
                        fold.Position = new Point(posX + fold.Width / 2, posY + fold.Height / 2);
                        result.Children.Add(fold);

                        result.Width = System.Math.Max(result.Width, posX + fold.Width);
                        result.Height = System.Math.Max(result.Height, posY + fold.Height);

                        // Vertical folds are placed left to right and horizontal folds top to
                        // bottom.
                        if (zone.Element.FoldsOrientation == Orientation.Vertical)
                            posX += fold.Width + gap;
                        if (zone.Element.FoldsOrientation == Orientation.Horizontal)
                            posY += fold.Height + gap;
                    }

                    // After n folds, entity n is placed where the folds ended, so a front face
                    // uses entities 0 to n.
                    if (paperZoneIndex < PrintDocument.Current.DocElements.Count)
                    {
                        fold = PrintDocument.Current.DocElements[paperZoneIndex].Entities[foldIndex] as Entity;
                        foldIndex++;

                        double width = fold.Width;
                        double height = fold.Height;
                        fold.Position = new Point(posX + width / 2, posY + height / 2);
                        result.Children.Add(fold);

                        result.Width = System.Math.Max(result.Width, posX + width);
                        result.Height = System.Math.Max(result.Height, posY + height);
                    }
                }

                if (PrintDocument.Current.RectoVerso)
                {
                    double addPosX = 0;
                    double addPosY = 0;

                    // Back faces go below the front layout when it is wider than tall, otherwise
                    // to its right.
                    if (result.Width > result.Height)
                        addPosY = result.Height + gap;
                    else
                        addPosX = result.Width + gap;

                    for (int paperZoneIndex = startDocElementIndex; paperZoneIndex < startDocElementIndex + PrintDocument.Current.Paper.Zones.Count; paperZoneIndex++)
                    {
                        int shift = 1;

                        Zone zone = PrintDocument.Current.Paper.Zones[paperZoneIndex - startDocElementIndex];
                        point = zone.Positions[0];

                        posX = point.X * Unit.Convert("cm", "idu");
                        posY = point.Y * Unit.Convert("cm", "idu");

                        // shift ends at the fold count plus 1, the entity after the front face.
                        // For example, with 2 folds, entities 0, 1 and 2 form the front and entity
                        // 3 is the back.
                        foreach (double curr in zone.Element.Folds)
                            shift++;

                        if (paperZoneIndex < PrintDocument.Current.DocElements.Count)
                        {
                            // Only one back entity is placed per zone, at the zone origin plus the
                            // recto-verso offset.
                            Entity fold = PrintDocument.Current.DocElements[paperZoneIndex].Entities[shift] as Entity;
                            shift++;

                            double width = fold.Width;
                            double height = fold.Height;
                            fold.Position = new Point(posX + addPosX + width / 2, posY + addPosY + height / 2);
                            result.Children.Add(fold);

                            result.Width = System.Math.Max(result.Width,
                                posX + addPosX + width);
                            result.Height = System.Math.Max(result.Height, posY + addPosY + height);
                        }
                    }
                }

                // Moves the layout so the smallest zone position lands at the origin and shrinks
                // the scene size by the same amount. For example, zones at 2 cm and 5 cm shift
                // everything left by the idu value of 2 cm.
                if (translationX > 0 || translationY > 0)
                {
                    foreach (Entity fold in result.Children)
                        fold.Position = new Point(fold.Position.X - translationX, fold.Position.Y - translationY);
                    result.Width -= translationX;
                    result.Height -= translationY;
                }

                // Scene.Current is set before the Scene property, whose change callback raises
                // SceneChanged and calls UpdatePreview.
                Scene.Current = result;

                Scene = result;
                Scene.ClipToBounds = false;

                #endregion
            }
        }
    }

}
