/*
 * Keeps one BarcodeCreator per symbology as remembered settings. Set stores a clone of an entity's
 * creator, and Apply loads the stored creator back into an entity with the same symbology. Save
 * and Load persist the creators at a file path as a collection of XAML strings. The collection
 * field is only a staging buffer that each Save and Load clears and refills; the dictionary holds
 * the live state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using PelbeTro.Plugin.Barcode.Gui;
using Neodynamic.WPF;

namespace PelbeTro.Plugin.Barcode.Core
{
    public class BarcodeCreatorSettings
    {
        private readonly BarcodeCreatorCollection _collection = new BarcodeCreatorCollection();

        /// <summary>
        /// Keyed by symbology, so a second Set for the same symbology replaces the first.
        /// </summary>
        private readonly Dictionary<Symbology, BarcodeCreator> _dico = new Dictionary<Symbology, BarcodeCreator>();

        /// <summary>
        /// Returns the number of stored definitions
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get
            {
                return _dico.Count;
            }
        }

        /// <summary>
        /// Applies the specified entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        public void Apply(BarcodeEntity entity)
        {
            // An entity whose symbology has no stored creator is left unchanged.
            if(_dico.ContainsKey(entity.Symbology))
            {
                entity.Load(_dico[entity.Symbology]);
            }
        }

        public void Set(BarcodeEntity entity)
        {
            if(entity == null || entity.BarcodeCreator == null)
            {
                throw new ArgumentNullException("BarcodeEnity or its Barcode creator is null");
            }

            BarcodeCreator barcodeCreator = entity.BarcodeCreator.Clone();

            if(_dico.ContainsKey(barcodeCreator.Symbology))
            {
                // Replace
                _dico[barcodeCreator.Symbology] = barcodeCreator;
            }
            else
            {
                _dico.Add(barcodeCreator.Symbology, barcodeCreator);
            }
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        public void Save(string path)
        {
            // Clear
            _collection.Clear();

            // Save as xaml
            foreach(KeyValuePair<Symbology, BarcodeCreator> pair in _dico)
            {
                // Store
                _collection.Add(pair.Value.SaveToXaml());
            }

            // Save as xml
            Debug.Assert(path != null, "path != null");
            _collection.Save(path);
        }

        public void Load(string path)
        {
            // Clear
            _collection.Clear();

            try
            {
                // Load
                BarcodeCreatorCollection tmp = BarcodeCreatorCollection.Load(path);
                // If reading the file fails, the previous dictionary stays in place, because it is
                // cleared only after this point. If parsing one XAML string fails, only the
                // creators added before it remain.
                _collection.AddRange(tmp);

                // Clear dico
                _dico.Clear();

                _collection.ForEach(delegate(string xaml)
               {
                   // Create the barcode creator
                   BarcodeCreator barcodeCrator = BarcodeCreator.CreateFromXaml(xaml);

                   // Add to dico
                   _dico.Add(barcodeCrator.Symbology, barcodeCrator);
               });
            }
            catch(Exception ex)
            {
                // Failures only reach trace output; the caller gets no signal that loading
                // stopped.
                Trace.WriteLine(ex.Message);
            }
        }
    }
}
