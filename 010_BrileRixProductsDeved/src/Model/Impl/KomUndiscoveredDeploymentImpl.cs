/*
 * An undiscovered deployment whose id doubles as its name, so GetId and GetFullName return the
 * same string.
 */
using System;

using BrileRix.Util;
using BrileRix.Metadata.Impl;

namespace BrileRix.Products.Deved.Model.Impl
{
    [System.Serializable]
    public class KomUndiscoveredDeploymentImpl : KomUndiscoveredObjectImpl, KomUndiscoveredDeployment
    {
        public KomUndiscoveredDeploymentImpl(String id) : base(id, id)
        {
        }
    }
}
