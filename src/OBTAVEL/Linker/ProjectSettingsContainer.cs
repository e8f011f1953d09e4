/*
 * Declares an empty subclass of OBTAVELSettingsData in the Linker namespace; it adds no members,
 * so all its data comes from the base type.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;
using System.Xml.Serialization;
using Object = UnityEngine.Object;
using ProductCatalog = UnityEngine.Purchasing.ProductCatalog;
using ProductDescription = UnityEngine.Purchasing.ProductDescription;
using ProductType = UnityEngine.Purchasing.ProductType;

namespace OBTAVEL.Linker
{
    public class ProjectSettingsContainer : OBTAVELSettingsData
    {

    }
}
