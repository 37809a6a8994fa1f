/*
 * Members an effect control implements: a property-name list, filling it, and refreshing controls.
 */
using System;
using System.Collections.Generic;

namespace TordaVan.EffectControls
{
    public interface IUsrCtrlProperty
    {
        void RefreshAllControls();
        List<String> propertyNames { get; set; }
        void InitPropertyNames();
    }
}
