// Stand-in of UI Themes (UIThemes): Theme with its active variation and colour table, plain state.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UIThemes
{
    public readonly record struct VariationId(string Name);

    public readonly record struct OptionId(string Name);

    public class Theme : ScriptableObject
    {
        public sealed class Option
        {
            public Option(OptionId id) { Id = id; }
            public OptionId Id { get; }
        }

        /// <summary>The values of one kind (colours …) by variation and option; no values are set up, so all read as default.</summary>
        public sealed class ValuesWrapper<T>
        {
            private readonly Dictionary<string, Option> options = new();

            public Option GetOption(string name)
            {
                if (!options.TryGetValue(name, out var option))
                    options[name] = option = new Option(new OptionId(name));
                return option;
            }

            public T Get(VariationId variation, OptionId option) => default;
        }

        public event Action<VariationId> OnChange;

        public VariationId ActiveVariationId { get; private set; } = new VariationId("Default");

        public ValuesWrapper<Color> Colors { get; } = new ValuesWrapper<Color>();

        public void SetActiveVariation(string name)
        {
            ActiveVariationId = new VariationId(name);
            OnChange?.Invoke(ActiveVariationId);
        }
    }
}
