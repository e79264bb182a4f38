/*
 * Builds the wizard's starting pages, up to 12 knobs and 12 buttons per page, with knobs on device
 * indexes 0–11 and buttons on 12–23. The first CreatePages overload takes raw parameters. It keeps
 * at most 128 automatable ones and sorts them by step count into knobs or buttons. The second
 * overload takes existing mappings, lets each infer its behavior, and sorts by ControlType. It
 * puts one bypass mapping first on page 1 and rewrites each placed mapping's DeviceIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxleNor.Core.Parameters;

namespace IxleNor.Core.Profiles;

/// <summary>
/// Calculates initial page layout for profile wizard
/// </summary>
public static class DefaultProfileLayoutService
{
    /// <summary>
    /// Create initial empty page
    /// </summary>
    public static ProfilePage CreateInitialPage()
    {
        // PageIndex -1 lies outside the 0-based indexes CreatePages assigns, and the mapping list
        // starts empty rather than null.
        return new ProfilePage
        {
            PageName = "Unsorted",
            PageIndex = -1,
            ParameterMappings = new List<ParameterMapping>()
        };
    }

    /// <summary>
    /// Calculate initial pages from parameters
    /// </summary>
    /// <param name="parameters">List of parameters to map</param>
    /// <returns>List of pages with parameter mappings</returns>
    public static List<ProfilePage> CreatePages(List<Parameter> parameters)
	{
        // The 128 cap applies in input order before the knob/button split, so later automatable
        // parameters are dropped.
        List<Parameter> automatableList = parameters
            .Where(p => p.Automatable)
            .Take(128)
            .ToList();

        // More than two steps makes a knob; two or fewer makes a button.
        List<Parameter> listWhereSteps2AndKnob = automatableList
            .Where(p => p.Steps > 2)
            .ToList();

        List<Parameter> listWhereSteps2AndButton = automatableList
            .Where(p => p.Steps <= 2)
            .ToList();

		// Ceiling division of the larger group by 12, with a floor of one page. For example, 30
		// knobs and 5 buttons give (30+11)/12 = 3 pages, with buttons only on page 1. No
		// parameters still gives one empty page, named below.
		int pageCount = Math.Max(1,
			(Math.Max(listWhereSteps2AndKnob.Count, listWhereSteps2AndButton.Count) + 12 - 1) / 12);

		List<ProfilePage> pages = new List<ProfilePage>();
		
		for (int i = 0; i < pageCount; i++)
		{
			var pageKnobParams = listWhereSteps2AndKnob.Skip(i * 12).Take(12);
			var pageButtonParams = listWhereSteps2AndButton.Skip(i * 12).Take(12);
			
			// Knob device indexes come from the position within the page (0–11); buttons are
			// offset by 12 (12–23), and knobs precede buttons in the list.
			List<ParameterMapping> mappings = pageKnobParams
				.Select((p, index) => CreateMapping(p, Controls.ControlType.Knob, index))
				.Concat(pageButtonParams.Select((p, index) => CreateMapping(p, Controls.ControlType.Button, index + 12)))
				.ToList();
			
			pages.Add(new ProfilePage
			{
				PageName = mappings.Count > 0 ? $"Page {i + 1}" : "No params. available",
				PageIndex = i,
				ParameterMappings = mappings
			});
		}
		
        return pages;
	}

    private static ParameterMapping CreateMapping(Parameter parameter, Controls.ControlType controlType, int deviceIndex)
    {
        ParameterMapping mapping = new ParameterMapping
        {
            Parameter = parameter,
            Steps = (ushort)parameter.Steps,
            ControlType = controlType,
            DeviceIndex = deviceIndex
        };

        mapping.InferTypesFromAbletonNativeParameter();

        return mapping;
    }

    /// <summary>
    /// Calculate initial pages from parameter mappings (plugin-agnostic).
    /// </summary>
    /// <param name="parameterMappings">List of parameter mappings to layout</param>
    /// <returns>List of pages with parameter mappings</returns>
    public static List<ProfilePage> CreatePages(List<IParameterMapping> parameterMappings)
    {
        // Infer the behavior type for all mappings
        foreach (var m in parameterMappings)
            m.InferControlBehaviorType();

        // Mappings of any other control type, apart from the bypass below, are not placed on any
        // page.
        var knobs = parameterMappings.Where(p => p.ControlType == Controls.ControlType.Knob).ToList();
        var buttons = parameterMappings.Where(p => p.ControlType == Controls.ControlType.Button).ToList();
        // Only the first bypass mapping is used.
        var bypass = parameterMappings.FirstOrDefault(p => p.ControlType == Controls.ControlType.Bypass);

        // A bypass alone still gets the first page; an empty input yields zero pages and takes
        // the placeholder branch below.
        int pageCount = Math.Max((Math.Max(knobs.Count, buttons.Count) + 12 - 1) / 12, bypass != null ? 1 : 0);
        var pages = new List<ProfilePage>();

        // Zero happens only when there are no knobs, buttons or bypass.
        if (pageCount == 0)
        {
            var empty = new ProfilePage
            {
                PageName = "No params. available",
                PageIndex = 0,
                ParameterMappings = new List<ParameterMapping>()
            };
            pages.Add(empty);
            return pages;
        }

        for (int i = 0; i < pageCount; i++)
        {
            // Counters restart on every page, so each page numbers its knobs from 0 and its
            // buttons from 12.
            int knobDeviceIndex = 0;
            int buttonDeviceIndex = 12;

            var page = new ProfilePage
            {
                PageName = $"Page {i + 1}",
                PageIndex = i
            };
            page.ParameterMappings = new List<ParameterMapping>();

            // The bypass keeps its own DeviceIndex and appears only on the first page, ahead of
            // the knobs.
            if (i == 0 && bypass != null)
                page.ParameterMappings.Add((ParameterMapping)bypass);

            for (int j = 0; j < 12; j++)
            {
				// j + i*12 is the global position. For example, with 15 knobs, page 2 (i=1) takes
				// knobs 12–14 as device indexes 0–2.
				if (j + i * 12 < knobs.Count)
				{
					var m = knobs[j + i * 12];

					// This writes to the caller's mapping objects, so their DeviceIndex changes
					// too.
					m.DeviceIndex = knobDeviceIndex++;
                    page.ParameterMappings.Add((ParameterMapping)m);
				}

                if (j + i * 12 < buttons.Count)
				{
					var m = buttons[j + i * 12];

					m.DeviceIndex = buttonDeviceIndex++;
                    page.ParameterMappings.Add((ParameterMapping)m);
				}

            }

            pages.Add(page);
        }

		return pages;
	}
}
