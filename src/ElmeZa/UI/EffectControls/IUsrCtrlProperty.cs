/*
 * Contract for a user control that can refresh its child controls and holds a list of property
 * names.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ElmeZa.UI.EffectControls
{
    public interface IUsrCtrlProperty
    {
        void RefreshAllControls();
        List<String> propertyNames { get; set; }
        void InitPropertyNames();
    }
}
