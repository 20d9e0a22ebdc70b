/*
 * Builds image catalog ids for XML attributes, XML elements, local resources and system resources
 * by pairing one shared catalog GUID with a numeric id for each icon.
 */
using System;
using Microsoft.VisualStudio.Core.Imaging;

namespace Xamarin.AndroidDesigner.Editor
{
    class KnownImageIds {
        public static readonly Guid ImageCatalogGuid = Guid.Parse ("ae27a6b0-e345-4288-96df-5eaf394ee369");

        public const int XMLAttributeId = 3564;
        public const int XMLElementId = 3573;
        public const int LocalResourcesId = 1741;
        public const int SystemResourcesId = 3030;

        /// <summary>
        /// Each ImageId is created once, when the class initializes, and the same value is returned
        /// on every read.
        /// </summary>
        public static ImageId XMLAttribute { get; } = new ImageId (ImageCatalogGuid, XMLAttributeId);
        public static ImageId XMLElement { get; } = new ImageId (ImageCatalogGuid, XMLElementId);
        public static ImageId LocalResources { get; } = new ImageId (ImageCatalogGuid, LocalResourcesId);
        public static ImageId SystemResources { get; } = new ImageId (ImageCatalogGuid, SystemResourcesId);
    }
}
