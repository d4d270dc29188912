/*
 * Puts a new previewer control in Content each time the DataContext changes to a node. The
 * control's type is chosen by file extension from a JSON map in the settings, with
 * ShellThumbnailPreviewer as the fallback. The map is parsed on first use and kept in the static
 * associations list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using ObleTor.Clients.Windows.Util.Api;
using UiSettings = ObleTor.Clients.Windows.Ui.Properties.Settings;

namespace ObleTor.Clients.Windows.Ui.Controls.Previewers
{
	/// <summary>
	/// Shows the node of its DataContext in the previewer that Settings.PreviewerSettings names
	/// for its extension, else as the shell's thumbnail.
	/// </summary>
	public class Previewer : ContentControl
	{
		private static List<PreviewerAssociation> associations;

		public Previewer()
		{
			DataContextChanged += (sender, e) => ShowPreviewer(e.NewValue as INode);
		}

		private static List<PreviewerAssociation> Associations
		{
			get
			{
				if (associations == null)
				{
					// Settings map extension keys to type names; a name that is not found in this
					// assembly is dropped, so its extension falls back to the thumbnail previewer.
					var settings = JsonSerializer.Deserialize<Dictionary<string, string>>(new UiSettings().PreviewerSettings);
					associations = settings.Select(s => new PreviewerAssociation { Extension = s.Key, Type = typeof(Previewer).Assembly.GetType(s.Value) })
						.Where(a => a.Type != null).ToList();
				}
				return associations;
			}
		}

		private void ShowPreviewer(INode node)
		{
			var old = Content as FrameworkElement;
			if (old != null)
				old.DataContext = null;
			if (node == null)
			{
				Content = null;
				return;
			}
			// A FileExtension of "pdf" is looked up as ".pdf"; a null one is passed to Matches as
			// null.
			var extension = node.FileExtension == null ? null : "." + node.FileExtension;
			var association = Associations.FirstOrDefault(a => a.Matches(extension));
			var type = association == null ? typeof(ShellThumbnailPreviewer) : association.Type;
			var previewer = (FrameworkElement)Activator.CreateInstance(type);
			Content = previewer;
			previewer.DataContext = node;
		}
	}
}
