// Stand-in for the maker's theme library (Alta.Themes.Controls); not this project's code.
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Layout;

namespace Alta.Themes.Controls;

/// <summary>Shows its Header above its Content.</summary>
public class GroupBox : HeaderedContentControl
{
    static GroupBox()
    {
        TemplateProperty.OverrideDefaultValue<GroupBox>(new FuncControlTemplate<GroupBox>((box, scope) =>
            new DockPanel
            {
                Children =
                {
                    new ContentPresenter
                    {
                        Name = "PART_HeaderPresenter",
                        FontWeight = Avalonia.Media.FontWeight.SemiBold,
                        Margin = new Avalonia.Thickness(0, 0, 0, 6),
                        [DockPanel.DockProperty] = Dock.Top,
                        [!ContentPresenter.ContentProperty] = box[!HeaderProperty],
                    }.RegisterInNameScope(scope),
                    new ContentPresenter
                    {
                        Name = "PART_ContentPresenter",
                        HorizontalAlignment = HorizontalAlignment.Left,
                        [!ContentPresenter.ContentProperty] = box[!ContentProperty],
                    }.RegisterInNameScope(scope),
                },
            }));
    }
}
