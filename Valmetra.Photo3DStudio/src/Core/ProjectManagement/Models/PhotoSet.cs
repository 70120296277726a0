/*
 * Keeps a photo set as rows, each holding its own sorted image collection, and lists the export
 * profile types the set accepts. AddImage and RemoveImage are the paths that change the rows. Each
 * edits one row, checks through AssertInvariants that ordering ids are unique within every row,
 * and only then raises its event. ColsCount, ImagesCount and Images are computed from Rows on
 * every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Catel.Collections;
using Catel.Data;
using FluentAssertions;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Export.Profiles.Models;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.Models
{
    public class PhotoSet : ProjectContentBase
    {
        /// <summary>
        /// Returned as-is by AcceptableExportProfileTypes, so the set offers exactly these six
        /// profile kinds.
        /// </summary>
        private static readonly Type[] ExportProfileTypes =
        {
            typeof(OriginalImagesExportProfile),
            typeof(ProcessedImagesExportProfile),
            typeof(HtmlPlayerExportProfile),
            typeof(PhotoSetToVideoExportProfile),
            typeof(PhotoSetToCloudExportProfile),
            typeof(ImageAtlasExportProfile),
        };

        public static readonly PropertyData RowsProperty = RegisterProperty(nameof(Rows), typeof(FastObservableCollection<PhotoSetRow>));

        public override IReadOnlyCollection<Type> AcceptableExportProfileTypes => ExportProfileTypes;

        public event TypedEventHandler<PhotoSetImage, bool> ImageImported;

        public event TypedEventHandler<PhotoSet> ImageRemoved;

        public FastObservableCollection<PhotoSetRow> Rows
        {
            get => GetValue<FastObservableCollection<PhotoSetRow>>(RowsProperty);
            set => SetValue(RowsProperty, value);
        }

        /// <summary>
        /// Takes the width from the first row only, and is 0 when there are no rows.
        /// </summary>
        public int ColsCount => Rows.FirstOrDefault()?.Images.Count ?? 0;
        public int ImagesCount => Rows.Sum(row => row.Images.Count);

        /// <summary>
        /// The images of all rows, row by row.
        /// </summary>
        public IEnumerable<PhotoSetImage> Images => Rows?.SelectMany(row => row.Images) ?? Enumerable.Empty<PhotoSetImage>();

        public void AddImage(PhotoSetImage image, int rowIndex, bool isReshoot)
        {
            // Pads with empty rows until rowIndex exists; with 1 row and rowIndex 3, rows 1, 2 and
            // 3 are added, and rows 1 and 2 stay empty.
            while (rowIndex >= Rows.Count)
            {
                Rows.Add(new PhotoSetRow
                {
                    Images = new FastObservableCollection<PhotoSetImage>()
                });
            }

            var row = Rows[rowIndex];
            row.Images.Add(image);
            row.Images.Sort();

            // A duplicate ordering id throws here, after the image is already in the row, so
            // ImageImported is not raised.
            AssertInvariants();

            ImageImported?.Invoke(image, isReshoot);
        }

        public void RemoveImage(PhotoSetImage image)
        {
            image.PhotoSet.Should().Be(this);

            // Remove runs as the predicate on every row, so Single removes the image wherever it
            // is found and throws if it was in no row or in more than one.
            var row = image.PhotoSet.Rows.Single(r => r.Images.Remove(image));

            // Dropping an emptied row shifts the index of every later row down by one.
            if (row.Images.Count == 0)
            {
                image.PhotoSet.Rows.Remove(row);
            }

            AssertInvariants();

            ImageRemoved?.Invoke(this);
        }

        private void AssertInvariants()
        {
            foreach (var row in Rows)
            {
                row.Images
                    .Select(i => i.OrderingId)
                    .Should()
                    .OnlyHaveUniqueItems();
            }
        }

        public PhotoSet()
        {
            Rows = new FastObservableCollection<PhotoSetRow>();
        }

        /// <summary>
        /// Rows being replaced also announces ColsCount and ImagesCount, since both are computed
        /// from it.
        /// </summary>
        protected override void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.PropertyName.Equals(nameof(Rows)))
            {
                RaisePropertyChanged(nameof(ColsCount));
            }
            if (e.PropertyName.Equals(nameof(Rows)))
            {
                RaisePropertyChanged(nameof(ImagesCount));
            }
        }
    }

    public class PhotoSetRow
    {
        public FastObservableCollection<PhotoSetImage> Images { get; set; }
    }
}
