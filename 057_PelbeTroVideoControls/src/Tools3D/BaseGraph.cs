using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace PelbeTro.Video.Controls.Tools3D
{
    /// <summary>
    /// A 3D graph of key/value pieces, drawn in a Viewport3D. Generate rebuilds the model from the
    /// pieces; ItemAction reports what the user did with a piece.
    /// </summary>
    public abstract class BaseGraph : Viewport3D
    {
        private readonly ObservableCollection<BaseGraphPiece> _pieces = new ObservableCollection<BaseGraphPiece>();
        private readonly ModelVisual3D _model = new ModelVisual3D();

        protected BaseGraph()
        {
            Children.Add(_model);
        }

        public ObservableCollection<BaseGraphPiece> Pieces
        {
            get { return _pieces; }
        }

        public ViewMode ViewMode { get; set; }

        public event GraphActionDelegate ItemAction;

        /// <summary>Generates every piece and shows their geometries.</summary>
        public virtual void Generate()
        {
            Model3DGroup group = new Model3DGroup();
            foreach (BaseGraphPiece piece in _pieces)
            {
                piece.Generate();
                if (piece.Geometry != null)
                    group.Children.Add(piece.Geometry);
            }
            _model.Content = group;
        }

        protected void RaiseItemAction(BaseGraphPiece piece)
        {
            if (ItemAction != null)
                ItemAction(this, piece.Key, piece.Value);
        }
    }
}
