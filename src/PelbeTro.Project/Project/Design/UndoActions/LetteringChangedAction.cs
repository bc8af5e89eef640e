/*
 * Records a LetteringEntity's text, font, layout and jitter settings so they can be put back
 * later. The constructor takes a snapshot of the entity's current state. Each Commit swaps that
 * snapshot with the entity's live values, so repeated calls alternate between the two states.
 * Brush, pen and wrap-grid objects are stored as XAML text rather than as object references.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

using PelbeTro.Design;
using PelbeTro.Controls;
using PelbeTro.Utilities;
using PelbeTro.Project.Design.Entities;

namespace PelbeTro.Project.Design.UndoActions
{
    public class LetteringChangedAction : UndoAction
    {
        /// <summary>
        /// These fields hold the state the next Commit applies. After each Commit they hold the
        /// state it replaced.
        /// </summary>
        private String _text;
        private FontFamily _font;
        private bool _mergeCharacters;
        private double _spacing;
        private double _waving;
        private double _horizontalScale;
        private double _verticalScale;
        private double _characterRotation;
        private double _positionJitter;
        private double _rotationJitter;
        private int _seed;
        /// <summary>
        /// Stored as XAML strings so later edits to the entity's live Brush, PenCollection or
        /// WrapGrid objects cannot change the snapshot.
        /// </summary>
        private String _background;
        private String _pens;
        private String _wrapGrid;
        private List<WrapGrid> _grids = new List<WrapGrid>();

        /// <summary>
        /// The entity's internal last width and height are swapped together with the settings.
        /// </summary>
        private double _lastWidth;
        private double _lastHeight;

        /// <summary>
        /// Expects a LetteringEntity. Its values at construction time become the snapshot.
        /// </summary>
        public LetteringChangedAction(object entity)
            : base(entity as Entity)
        {
            LetteringEntity item = entity as LetteringEntity;

            _text = item.Text;
            _font = item.Font;
            _mergeCharacters = item.MergeCharacters;
            _spacing = item.Spacing;
            _waving = item.Waving;
            _horizontalScale = item.HorizontalScale;
            _verticalScale = item.VerticalScale;
            _characterRotation = item.CharacterRotation;
            _positionJitter = item.PositionJitter;
            _rotationJitter = item.RotationJitter;
            _seed = item.Seed;
            _background = System.Windows.Markup.XamlWriter.Save(item.Background);
            _pens = System.Windows.Markup.XamlWriter.Save(item.Pens);
            _wrapGrid = System.Windows.Markup.XamlWriter.Save(item.WrapGrid);

            _lastWidth = item._lastWidth;
            _lastHeight = item._lastHeight;
        }

        /// <summary>
        /// Swaps state both ways. Example: the snapshot has Spacing 2 and the entity has 5. After
        /// Commit the entity has 2 and the field holds 5, and the next Commit brings back 5.
        /// </summary>
        public override void Commit()
        {
            LetteringEntity item = Items[0] as LetteringEntity;

            // The current values must be read before any assignment below, or the swap would lose
            // them.
            string text = item.Text;
            FontFamily font = item.Font;
            bool mergeCharacters = item.MergeCharacters;
            double spacing = item.Spacing;
            double waving = item.Waving;
            double horizonScale = item.HorizontalScale;
            double verticalScale = item.VerticalScale;
            double characterRotation = item.CharacterRotation;
            double positionJitter = item.PositionJitter;
            double rotationJitter = item.RotationJitter;
            int seed = item.Seed;
            // Serialized before the setters run, so the XAML reflects the outgoing objects.
            string background = System.Windows.Markup.XamlWriter.Save(item.Background);
            string pens = System.Windows.Markup.XamlWriter.Save(item.Pens);
            string wrapGrid = System.Windows.Markup.XamlWriter.Save(item.WrapGrid);

            double lastWidth = item._lastWidth;
            double lastHeight = item._lastHeight;

            item.Text = _text;
            item.Font = _font;
            item.MergeCharacters = _mergeCharacters;
            item.Spacing = _spacing;
            item.Waving = _waving;
            item.HorizontalScale = _horizontalScale;
            item.VerticalScale = _verticalScale;
            item.CharacterRotation = _characterRotation;
            item.PositionJitter = _positionJitter;
            item.RotationJitter = _rotationJitter;
            item.Seed = _seed;
            // Parse builds new objects on each call. The as casts give null if the XAML yields
            // another type.
            item.Background = System.Windows.Markup.XamlReader.Parse(_background) as Brush;
            item.Pens = System.Windows.Markup.XamlReader.Parse(_pens) as PenCollection;
            item.WrapGrid = System.Windows.Markup.XamlReader.Parse(_wrapGrid) as WrapGrid;

            item._lastWidth = _lastWidth;
            item._lastHeight = _lastHeight;

            // The replaced values become the snapshot for the following Commit.
            _text = text;
            _font = font;
            _mergeCharacters = mergeCharacters;
            _spacing = spacing;
            _waving = waving;
            _horizontalScale = horizonScale;
            _verticalScale = verticalScale;
            _characterRotation = characterRotation;
            _positionJitter = positionJitter;
            _rotationJitter = rotationJitter;
            _seed = seed;
            _background = background;
            _pens = pens;
            _wrapGrid = wrapGrid;

            _lastWidth = lastWidth;
            _lastHeight = lastHeight;

            // Requests a redraw once every property has been swapped.
            item.InvalidateVisual();
        }
    }
}
