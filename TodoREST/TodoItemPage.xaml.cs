using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

using Xamarin.Forms;
using TodoREST.Models;

namespace TodoREST
{
	public partial class TodoItemPage : ContentPage
	{
		/// <summary>
		/// True for an item that has not been stored yet. OnSaveActivated passes it to
		/// SaveTaskAsync, and with it set OnDeleteActivated only closes the page without calling
		/// DeleteTaskAsync.
		/// </summary>
		bool isNewItem;

		/// <summary>
		/// Top-level nodes of the four choice trees, parsed once in the constructor. A picker's
		/// SelectedIndex is used directly as a position in these lists or in a node's children
		/// array, so picker item order must match tree order.
		/// </summary>
		List<AppChoiseType> ItemsPlace;
		List<AppChoiseType> ItemsPlacePartner;
		List<AppChoiseType> ItemsCommunicationPartner;
		List<AppChoiseType> ItemsMediaType;

		private TodoItem item;

		/// <summary>
		/// Place tree, shown in stack2: four picker levels plus a free-text entry, all created in
		/// code. Only the levels the current selection reaches are children of the stack, and
		/// OnSaveActivated reads that membership to decide whether the text is kept.
		/// </summary>
		private Picker picker;
		private Picker picker2;
		private Picker picker3;
		private Picker picker4;
		private Entry textField;

		/// <summary>
		/// Communication partner tree, shown in stack3, with the same four levels plus text entry.
		/// </summary>
		private Picker pickerPartner;
		private Picker picker2Partner;
		private Picker picker3Partner;
		private Picker picker4Partner;
		private Entry textFieldPartner;

		/// <summary>
		/// Partner place tree, shown in stack4, with the same four levels plus text entry.
		/// </summary>
		private Picker pickerPartnerPlace;
		private Picker picker2PartnerPlace;
		private Picker picker3PartnerPlace;
		private Picker picker4PartnerPlace;
		private Entry textFieldPartnerPlace;

		/// <summary>
		/// Media type tree, shown in stack1, with the same four levels plus text entry.
		/// </summary>
		private Picker pickerMediaType;
		private Picker picker2MediaType;
		private Picker picker3MediaType;
		private Picker picker4MediaType;
		private Entry textFieldMediaType;

		private bool alertShown;

		public TodoItemPage(bool isNew = false)
		{
			InitializeComponent();

			isNewItem = isNew;

			// OnBindingContextChanged assigns item again once a binding context is set, and it is
			// the method that reads it.
			item = (TodoItem)BindingContext;
			// Each key must be present in Application.Current.Properties and hold a JSON array of
			// choice nodes. A missing key makes the dictionary indexer throw, so the page cannot
			// be built.
			ItemsPlace = JsonConvert.DeserializeObject<List<AppChoiseType>>(Xamarin.Forms.Application.Current.Properties["Place"].ToString());
			ItemsPlacePartner = JsonConvert.DeserializeObject<List<AppChoiseType>>(Xamarin.Forms.Application.Current.Properties["PlacePartner"].ToString());
			ItemsCommunicationPartner = JsonConvert.DeserializeObject<List<AppChoiseType>>(Xamarin.Forms.Application.Current.Properties["CommunicationPartner"].ToString());
			ItemsMediaType = JsonConvert.DeserializeObject<List<AppChoiseType>>(Xamarin.Forms.Application.Current.Properties["MediaType"].ToString());

			// Every picker and entry starts empty and off screen. Only the first level of each
			// tree is filled and added to its stack below.
			picker = new Picker { Title = "Bitte wählen", VerticalOptions = LayoutOptions.CenterAndExpand };
			picker2 = new Picker { Title = "Bitte wählen", VerticalOptions = LayoutOptions.CenterAndExpand };
			picker3 = new Picker { Title = "Bitte wählen", VerticalOptions = LayoutOptions.CenterAndExpand };
			picker4 = new Picker { Title = "Bitte wählen", VerticalOptions = LayoutOptions.CenterAndExpand };
			textField = new Entry { Placeholder = "Freie Eingabe", VerticalOptions = LayoutOptions.CenterAndExpand };

			pickerPartner = new Picker { Title = "Bitte wählen", VerticalOptions = LayoutOptions.CenterAndExpand };
			picker2Partner = new Picker { Title = "Bitte wählen", VerticalOptions = LayoutOptions.CenterAndExpand };
			picker3Partner = new Picker { Title = "Bitte wählen", VerticalOptions = LayoutOptions.CenterAndExpand };
			picker4Partner = new Picker { Title = "Bitte wählen", VerticalOptions = LayoutOptions.CenterAndExpand };
			textFieldPartner = new Entry { Placeholder = "Freie Eingabe", VerticalOptions = LayoutOptions.CenterAndExpand };

			pickerPartnerPlace = new Picker { Title = "Bitte wählen", VerticalOptions = LayoutOptions.CenterAndExpand };
			picker2PartnerPlace = new Picker { Title = "Bitte wählen", VerticalOptions = LayoutOptions.CenterAndExpand };
			picker3PartnerPlace = new Picker { Title = "Bitte wählen", VerticalOptions = LayoutOptions.CenterAndExpand };
			picker4PartnerPlace = new Picker { Title = "Bitte wählen", VerticalOptions = LayoutOptions.CenterAndExpand };
			textFieldPartnerPlace = new Entry { Placeholder = "Freie Eingabe", VerticalOptions = LayoutOptions.CenterAndExpand };

			pickerMediaType = new Picker { Title = "Bitte wählen", VerticalOptions = LayoutOptions.CenterAndExpand };
			picker2MediaType = new Picker { Title = "Bitte wählen", VerticalOptions = LayoutOptions.CenterAndExpand };
			picker3MediaType = new Picker { Title = "Bitte wählen", VerticalOptions = LayoutOptions.CenterAndExpand };
			picker4MediaType = new Picker { Title = "Bitte wählen", VerticalOptions = LayoutOptions.CenterAndExpand };
			textFieldMediaType = new Entry { Placeholder = "Freie Eingabe", VerticalOptions = LayoutOptions.CenterAndExpand };


			// MediaTyp
			pickerMediaType.Items.Clear();
			// Root labels are added in list order, so index 2 in the picker is ItemsMediaType[2].
			foreach (var i in ItemsMediaType)
			{
				pickerMediaType.Items.Add(i.label);
			}

			// Only level one goes into stack1 here; the handlers add the lower levels once a
			// selection reaches them.
			stack1.Children.Add(pickerMediaType);

			// Each level clears everything below it, the free-text field included, before
			// refilling, so a change higher up never leaves stale lower pickers, indices or text.
			// Setting SelectedIndex to -1 before Items.Clear makes the lower handlers run with -1
			// and skip their lookup.
			pickerMediaType.SelectedIndexChanged += (object sender, EventArgs args) =>
			{
				// Removing a view that is not currently in the stack does nothing, so all lower
				// views can be dropped without checking which are shown.
				stack1.Children.Remove(textFieldMediaType);
				stack1.Children.Remove(picker2MediaType);
				stack1.Children.Remove(picker3MediaType);
				stack1.Children.Remove(picker4MediaType);

				picker2MediaType.SelectedIndex = -1;
				picker3MediaType.SelectedIndex = -1;
				picker4MediaType.SelectedIndex = -1;

				picker2MediaType.Items.Clear();
				picker3MediaType.Items.Clear();
				picker4MediaType.Items.Clear();

				// The handler also sees -1 when this picker is reset or cleared, and in that case
				// every lower level stays removed.
				if (pickerMediaType.SelectedIndex != -1)
				{
					// ElementAt with the picker index is valid because the labels were added in
					// the same order as the list.
					var choice = ItemsMediaType.ElementAt(pickerMediaType.SelectedIndex);
					// A node with children opens the next picker. A leaf shows the free-text
					// field when allowText is true; false or null leaves it hidden.
					if (choice.children.Length != 0)
					{

						// children must be a non-null array, empty for a leaf, because Length and
						// foreach read it without a null check.
						foreach (var i in choice.children)
						{
							picker2MediaType.Items.Add(i.label);
						}

						// Levels are added after all lower views were removed, so the stack keeps
						// them in top-to-bottom order.
						stack1.Children.Add(picker2MediaType);
					}
					else
					{
						// allowText is nullable; the cast below runs only after this check.
						if (choice.allowText != null)
						{
							if ((bool)choice.allowText)
							{
								stack1.Children.Add(textFieldMediaType);
							}
							else
							{
								stack1.Children.Remove(textFieldMediaType);
							}
						}
					}
				}
			};

			// Same scheme one level down: it clears levels three and four and the text entry, then
			// fills level three or offers the text entry for the chosen level-two node.
			picker2MediaType.SelectedIndexChanged += (object sender, EventArgs args) =>
			{
				stack1.Children.Remove(textFieldMediaType);
				stack1.Children.Remove(picker3MediaType);
				stack1.Children.Remove(picker4MediaType);

				picker3MediaType.SelectedIndex = -1;
				picker4MediaType.SelectedIndex = -1;

				picker3MediaType.Items.Clear();
				picker4MediaType.Items.Clear();

				if (picker2MediaType.SelectedIndex != -1)
				{
					// The node is found again from the root using the upper picker's current
					// index. This relies on pickerMediaType still holding the selection that
					// filled this picker.
					var choice = ItemsMediaType.ElementAt(pickerMediaType.SelectedIndex).children.ElementAt(picker2MediaType.SelectedIndex);
					if (choice.children.Length != 0)
					{
						foreach (var i in choice.children)
						{
							picker3MediaType.Items.Add(i.label);
						}

						stack1.Children.Add(picker3MediaType);
					}
					else
					{
						if (choice.allowText != null)
						{
							if ((bool)choice.allowText)
							{
								stack1.Children.Add(textFieldMediaType);
							}
							else
							{
								stack1.Children.Remove(textFieldMediaType);
							}
						}
					}
				}
			};

			picker3MediaType.SelectedIndexChanged += (object sender, EventArgs args) =>
			{
				stack1.Children.Remove(textFieldMediaType);
				stack1.Children.Remove(picker4MediaType);

				picker4MediaType.SelectedIndex = -1;

				picker4MediaType.Items.Clear();

				if (picker3MediaType.SelectedIndex != -1)
				{
					// Example: indices 2, 0 and 1 walk ItemsMediaType[2].children[0].children[1].
					var choice = ItemsMediaType.ElementAt(pickerMediaType.SelectedIndex).children.ElementAt(picker2MediaType.SelectedIndex).children.ElementAt(picker3MediaType.SelectedIndex);
					if (choice.children.Length != 0)
					{
						foreach (var i in choice.children)
						{
							picker4MediaType.Items.Add(i.label);
						}

						stack1.Children.Add(picker4MediaType);
					}
					else
					{
						if (choice.allowText != null)
						{
							if ((bool)choice.allowText)
							{
								stack1.Children.Add(textFieldMediaType);
							}
							else
							{
								stack1.Children.Remove(textFieldMediaType);
							}
						}
					}
				}
			};

			// Level four is the deepest. A node here that has children opens no further picker,
			// and only a leaf can show the text entry.
			picker4MediaType.SelectedIndexChanged += (object sender, EventArgs args) =>
			{
				stack1.Children.Remove(textFieldMediaType);
				if (picker4MediaType.SelectedIndex != -1)
				{
					var choice = ItemsMediaType.ElementAt(pickerMediaType.SelectedIndex).children.ElementAt(picker2MediaType.SelectedIndex).children.ElementAt(picker3MediaType.SelectedIndex).children.ElementAt(picker4MediaType.SelectedIndex);
					if (choice.children.Length == 0)
					{
						if (choice.allowText != null)
						{
							if ((bool)choice.allowText)
							{
								stack1.Children.Add(textFieldMediaType);
							}
							else
							{
								stack1.Children.Remove(textFieldMediaType);
							}
						}
					}
				}
			};

			//ObjektOrt
			picker.Items.Clear();
			// Place tree, in stack2, with the same cascade as the media type tree.
			foreach (var i in ItemsPlace)
			{
				picker.Items.Add(i.label);
			}

			stack2.Children.Add(picker);

			// Same order as the media type handler: remove the lower views, set the lower indices
			// to -1, clear the lower items, then refill from the chosen node.
			picker.SelectedIndexChanged += (object sender, EventArgs args) =>
			{
				stack2.Children.Remove(textField);
				stack2.Children.Remove(picker2);
				stack2.Children.Remove(picker3);
				stack2.Children.Remove(picker4);

				picker2.SelectedIndex = -1;
				picker3.SelectedIndex = -1;
				picker4.SelectedIndex = -1;

				picker2.Items.Clear();
				picker3.Items.Clear();
				picker4.Items.Clear();

				if (picker.SelectedIndex != -1)
				{
					var choice = ItemsPlace.ElementAt(picker.SelectedIndex);
					if (choice.children.Length != 0)
					{

						foreach (var i in choice.children)
						{
							picker2.Items.Add(i.label);
						}

						stack2.Children.Add(picker2);
					}
					else
					{
						if (choice.allowText != null)
						{
							if ((bool)choice.allowText)
							{
								stack2.Children.Add(textField);
							}
							else
							{
								stack2.Children.Remove(textField);
							}
						}
					}
				}
			};

			picker2.SelectedIndexChanged += (object sender, EventArgs args) =>
			{
				stack2.Children.Remove(textField);
				stack2.Children.Remove(picker3);
				stack2.Children.Remove(picker4);

				picker3.SelectedIndex = -1;
				picker4.SelectedIndex = -1;

				picker3.Items.Clear();
				picker4.Items.Clear();

				if (picker2.SelectedIndex != -1)
				{
					// Example: picker at 0 and picker2 at 3 select ItemsPlace[0].children[3].
					var choice = ItemsPlace.ElementAt(picker.SelectedIndex).children.ElementAt(picker2.SelectedIndex);
					if (choice.children.Length != 0)
					{
						foreach (var i in choice.children)
						{
							picker3.Items.Add(i.label);
						}

						stack2.Children.Add(picker3);
					}
					else
					{
						if (choice.allowText != null)
						{
							if ((bool)choice.allowText)
							{
								stack2.Children.Add(textField);
							}
							else
							{
								stack2.Children.Remove(textField);
							}
						}
					}
				}
			};

			picker3.SelectedIndexChanged += (object sender, EventArgs args) =>
			{
				stack2.Children.Remove(textField);
				stack2.Children.Remove(picker4);

				picker4.SelectedIndex = -1;

				picker4.Items.Clear();

				if (picker3.SelectedIndex != -1)
				{
					// The whole path is rebuilt from the three upper pickers on every change;
					// nothing is cached between handlers.
					var choice = ItemsPlace.ElementAt(picker.SelectedIndex).children.ElementAt(picker2.SelectedIndex).children.ElementAt(picker3.SelectedIndex);
					if (choice.children.Length != 0)
					{
						foreach (var i in choice.children)
						{
							picker4.Items.Add(i.label);
						}

						stack2.Children.Add(picker4);
					}
					else
					{
						if (choice.allowText != null)
						{
							if ((bool)choice.allowText)
							{
								stack2.Children.Add(textField);
							}
							else
							{
								stack2.Children.Remove(textField);
							}
						}
					}
				}
			};

			// Deepest place level, where only a leaf decides whether textField is shown.
			picker4.SelectedIndexChanged += (object sender, EventArgs args) =>
			{
				stack2.Children.Remove(textField);
				if (picker4.SelectedIndex != -1)
				{
					var choice = ItemsPlace.ElementAt(picker.SelectedIndex).children.ElementAt(picker2.SelectedIndex).children.ElementAt(picker3.SelectedIndex).children.ElementAt(picker4.SelectedIndex);
					if (choice.children.Length == 0)
					{
						if (choice.allowText != null)
						{
							if ((bool)choice.allowText)
							{
								stack2.Children.Add(textField);
							}
							else
							{
								stack2.Children.Remove(textField);
							}
						}

					}
				}
			};

			//KommPartner
			pickerPartner.Items.Clear();
			// Communication partner tree, in stack3, with the same cascade.
			foreach (var i in ItemsCommunicationPartner)
			{
				pickerPartner.Items.Add(i.label);
			}

			stack3.Children.Add(pickerPartner);

			// Clears levels two to four and textFieldPartner before refilling, so no stale lower
			// choice survives a change here.
			pickerPartner.SelectedIndexChanged += (object sender, EventArgs args) =>
			{
				stack3.Children.Remove(textFieldPartner);
				stack3.Children.Remove(picker2Partner);
				stack3.Children.Remove(picker3Partner);
				stack3.Children.Remove(picker4Partner);

				picker2Partner.SelectedIndex = -1;
				picker3Partner.SelectedIndex = -1;
				picker4Partner.SelectedIndex = -1;

				picker2Partner.Items.Clear();
				picker3Partner.Items.Clear();
				picker4Partner.Items.Clear();

				if (pickerPartner.SelectedIndex != -1)
				{
					var choice = ItemsCommunicationPartner.ElementAt(pickerPartner.SelectedIndex);
					if (choice.children.Length != 0)
					{
						foreach (var i in choice.children)
						{
							picker2Partner.Items.Add(i.label);
						}

						stack3.Children.Add(picker2Partner);
					}
					else
					{
						if (choice.allowText != null)
						{
							if ((bool)choice.allowText)
							{
								stack3.Children.Add(textFieldPartner);
							}
							else
							{
								stack3.Children.Remove(textFieldPartner);
							}
						}
					}
				}
			};

			picker2Partner.SelectedIndexChanged += (object sender, EventArgs args) =>
			{
				stack3.Children.Remove(textFieldPartner);
				stack3.Children.Remove(picker3Partner);
				stack3.Children.Remove(picker4Partner);

				picker3Partner.SelectedIndex = -1;
				picker4Partner.SelectedIndex = -1;

				picker3Partner.Items.Clear();
				picker4Partner.Items.Clear();

				if (picker2Partner.SelectedIndex != -1)
				{
					// Walks from the root by the first two pickers' indices, e.g. 1 and 0 give
					// ItemsCommunicationPartner[1].children[0].
					var choice = ItemsCommunicationPartner.ElementAt(pickerPartner.SelectedIndex).children.ElementAt(picker2Partner.SelectedIndex);
					if (choice.children.Length != 0)
					{
						foreach (var i in choice.children)
						{
							picker3Partner.Items.Add(i.label);
						}

						stack3.Children.Add(picker3Partner);
					}
					else
					{
						if (choice.allowText != null)
						{
							if ((bool)choice.allowText)
							{
								stack3.Children.Add(textFieldPartner);
							}
							else
							{
								stack3.Children.Remove(textFieldPartner);
							}
						}
					}
				}
			};

			picker3Partner.SelectedIndexChanged += (object sender, EventArgs args) =>
			{
				stack3.Children.Remove(textFieldPartner);
				stack3.Children.Remove(picker4Partner);

				picker4Partner.SelectedIndex = -1;

				picker4Partner.Items.Clear();

				if (picker3Partner.SelectedIndex != -1)
				{
					var choice = ItemsCommunicationPartner.ElementAt(pickerPartner.SelectedIndex).children.ElementAt(picker2Partner.SelectedIndex).children.ElementAt(picker3Partner.SelectedIndex);
					if (choice.children.Length != 0)
					{
						foreach (var i in choice.children)
						{
							picker4Partner.Items.Add(i.label);
						}

						stack3.Children.Add(picker4Partner);
					}
					else
					{
						if (choice.allowText != null)
						{
							if ((bool)choice.allowText)
							{
								stack3.Children.Add(textFieldPartner);
							}
							else
							{
								stack3.Children.Remove(textFieldPartner);
							}
						}
					}
				}
			};

			// Deepest partner level, where only a leaf can show textFieldPartner.
			picker4Partner.SelectedIndexChanged += (object sender, EventArgs args) =>
			{
				stack3.Children.Remove(textFieldPartner);
				if (picker4Partner.SelectedIndex != -1)
				{
					var choice = ItemsCommunicationPartner.ElementAt(pickerPartner.SelectedIndex).children.ElementAt(picker2Partner.SelectedIndex).children.ElementAt(picker3Partner.SelectedIndex).children.ElementAt(picker4Partner.SelectedIndex);
					if (choice.children.Length == 0)
					{
						if (choice.allowText != null)
						{
							if ((bool)choice.allowText)
							{
								stack3.Children.Add(textFieldPartner);
							}
							else
							{
								stack3.Children.Remove(textFieldPartner);
							}
						}

					}
				}
			};

			//ObjektOrtPartner
			pickerPartnerPlace.Items.Clear();
			// Partner place tree, in stack4, with the same cascade.
			foreach (var i in ItemsPlacePartner)
			{
				pickerPartnerPlace.Items.Add(i.label);
			}

			stack4.Children.Add(pickerPartnerPlace);

			// Clears levels two to four and textFieldPartnerPlace before refilling from the chosen
			// root.
			pickerPartnerPlace.SelectedIndexChanged += (object sender, EventArgs args) =>
			{
				stack4.Children.Remove(textFieldPartnerPlace);
				stack4.Children.Remove(picker2PartnerPlace);
				stack4.Children.Remove(picker3PartnerPlace);
				stack4.Children.Remove(picker4PartnerPlace);

				picker2PartnerPlace.SelectedIndex = -1;
				picker3PartnerPlace.SelectedIndex = -1;
				picker4PartnerPlace.SelectedIndex = -1;

				picker2PartnerPlace.Items.Clear();
				picker3PartnerPlace.Items.Clear();
				picker4PartnerPlace.Items.Clear();

				if (pickerPartnerPlace.SelectedIndex != -1)
				{
					var choice = ItemsPlacePartner.ElementAt(pickerPartnerPlace.SelectedIndex);
					if (choice.children.Length != 0)
					{
						foreach (var i in choice.children)
						{
							picker2PartnerPlace.Items.Add(i.label);
						}

						stack4.Children.Add(picker2PartnerPlace);
					}
					else
					{
						if (choice.allowText != null)
						{
							if ((bool)choice.allowText)
							{
								stack4.Children.Add(textFieldPartnerPlace);
							}
							else
							{
								stack4.Children.Remove(textFieldPartnerPlace);
							}
						}
					}
				}
			};

			picker2PartnerPlace.SelectedIndexChanged += (object sender, EventArgs args) =>
			{
				stack4.Children.Remove(textFieldPartnerPlace);
				stack4.Children.Remove(picker3PartnerPlace);
				stack4.Children.Remove(picker4PartnerPlace);

				picker3PartnerPlace.SelectedIndex = -1;
				picker4PartnerPlace.SelectedIndex = -1;

				picker3PartnerPlace.Items.Clear();
				picker4PartnerPlace.Items.Clear();

				if (picker2PartnerPlace.SelectedIndex != -1)
				{
					// The level-two node comes from the root list by pickerPartnerPlace's index,
					// then by this picker's index.
					var choice = ItemsPlacePartner.ElementAt(pickerPartnerPlace.SelectedIndex).children.ElementAt(picker2PartnerPlace.SelectedIndex);
					if (choice.children.Length != 0)
					{
						foreach (var i in choice.children)
						{
							picker3PartnerPlace.Items.Add(i.label);
						}

						stack4.Children.Add(picker3PartnerPlace);
					}
					else
					{
						if (choice.allowText != null)
						{
							if ((bool)choice.allowText)
							{
								stack4.Children.Add(textFieldPartnerPlace);
							}
							else
							{
								stack4.Children.Remove(textFieldPartnerPlace);
							}
						}
					}
				}
			};

			picker3PartnerPlace.SelectedIndexChanged += (object sender, EventArgs args) =>
			{
				stack4.Children.Remove(textFieldPartnerPlace);
				stack4.Children.Remove(picker4PartnerPlace);

				picker4PartnerPlace.SelectedIndex = -1;

				picker4PartnerPlace.Items.Clear();

				if (picker3PartnerPlace.SelectedIndex != -1)
				{
					var choice = ItemsPlacePartner.ElementAt(pickerPartnerPlace.SelectedIndex).children.ElementAt(picker2PartnerPlace.SelectedIndex).children.ElementAt(picker3PartnerPlace.SelectedIndex);
					if (choice.children.Length != 0)
					{
						foreach (var i in choice.children)
						{
							picker4PartnerPlace.Items.Add(i.label);
						}

						stack4.Children.Add(picker4PartnerPlace);
					}
					else
					{
						if (choice.allowText != null)
						{
							if ((bool)choice.allowText)
							{
								stack4.Children.Add(textFieldPartnerPlace);
							}
							else
							{
								stack4.Children.Remove(textFieldPartnerPlace);
							}
						}
					}
				}
			};

			// Deepest partner place level, where only a leaf can show textFieldPartnerPlace.
			picker4PartnerPlace.SelectedIndexChanged += (object sender, EventArgs args) =>
			{
				stack4.Children.Remove(textFieldPartnerPlace);
				if (picker4PartnerPlace.SelectedIndex != -1)
				{
					var choice = ItemsPlacePartner.ElementAt(pickerPartnerPlace.SelectedIndex).children.ElementAt(picker2PartnerPlace.SelectedIndex).children.ElementAt(picker3PartnerPlace.SelectedIndex).children.ElementAt(picker4PartnerPlace.SelectedIndex);
					if (choice.children.Length == 0)
					{
						if (choice.allowText != null)
						{
							if ((bool)choice.allowText)
							{
								stack4.Children.Add(textFieldPartnerPlace);
							}
							else
							{
								stack4.Children.Remove(textFieldPartnerPlace);
							}
						}

					}
				}
			};

		}

		/// <summary>
		/// Depth-first search of node's subtree for id. When node itself matches, Parent is null.
		/// On the way back out each level replaces Parent with its own node, so for a deeper match
		/// Parent ends up as the subtree's top node, not the direct parent. Example: A has child B,
		/// B has child C, and C holds the id; Find(C) gives Parent null, Find(B) gives Parent B,
		/// Find(A) gives Parent A. No match returns null.
		/// </summary>
		public SearchResult Find(AppChoiseType node, int id)
		{
			if (node == null)
			{
				return null;
			}
			if (node.id == id)
			{
				return new SearchResult { Found = node, Parent = null };
			}
			// Leaves end the recursion through an empty children array; a null array here would
			// throw.
			foreach (var child in node.children)
			{
				SearchResult res = Find(child, id);
				if (res != null)
				{
					return new SearchResult { Found = res.Found, Parent = node };
				}
			};
			return null;
		}

		/// <summary>
		/// Tries each tree in choices in turn and returns the first hit for
		/// item.mediaTypeChoice.id. The result's Parent is the top node of the tree that holds it,
		/// or null when that top node is the stored choice itself. item.mediaTypeChoice must be
		/// set.
		/// </summary>
		public SearchResult FindParentMediaType(List<AppChoiseType> choices, int id)
		{
			foreach (var child in choices)
			{
				SearchResult res = Find(child, item.mediaTypeChoice.id);
				if (res != null)
				{
					return res;
				}
			};
			return null;
		}

		/// <summary>
		/// Same search for item.placeChoice.id over the given trees.
		/// </summary>
		public SearchResult FindParentPlace(List<AppChoiseType> choices, int id)
		{
			foreach (var child in choices)
			{
				SearchResult res = Find(child, item.placeChoice.id);
				if (res != null)
				{
					return res;
				}
			};
			return null;
		}

		/// <summary>
		/// Same search for item.communicationPartnerChoice.id over the given trees.
		/// </summary>
		public SearchResult FindParentPartner(List<AppChoiseType> choices, int id)
		{
			foreach (var child in choices)
			{
				SearchResult res = Find(child, item.communicationPartnerChoice.id);
				if (res != null)
				{
					return res;
				}
			};
			return null;
		}

		/// <summary>
		/// Same search for item.placePartnerChoice.id over the given trees.
		/// </summary>
		public SearchResult FindParentPlacePartner(List<AppChoiseType> choices, int id)
		{
			foreach (var child in choices)
			{
				SearchResult res = Find(child, item.placePartnerChoice.id);
				if (res != null)
				{
					return res;
				}
			};
			return null;
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			// Every step below reads fields of this bound item.
			item = (TodoItem)BindingContext;
			// The stored texts are filled in whatever choices the item has; each field shows
			// when its choice's picker reaches a leaf that allows text.
			if (item.placeText != null)
			{
				textField.Text = item.placeText;
			}
			if (item.mediaTypeText != null)
			{
				textFieldMediaType.Text = item.mediaTypeText;
			}
			if (item.placePartnerText != null)
			{
				textFieldPartnerPlace.Text = item.placePartnerText;
			}
			if (item.communicationPartnerText != null)
			{
				textFieldPartner.Text = item.communicationPartnerText;
			}
			if(item.placeChoice != null)
			{
				// sr.Parent is the top-level ancestor of the stored choice, or null when the
				// choice is a root. Searching again inside that ancestor's children makes
				// sr2.Parent the level-two ancestor, and once more makes sr3.Parent the
				// level-three ancestor; each is null when the choice sits at that level. The id
				// must exist in ItemsPlace, since sr is used without a null check.
				SearchResult sr = FindParentPlace(ItemsPlace, item.placeChoice.id);
				SearchResult sr2 = null;
				SearchResult sr3 = null;
				if (sr.Parent != null)
				{
					sr2 = FindParentPlace(sr.Parent.children.ToList(), sr.Found.id);
					if (sr2.Parent != null)
					{
						sr3 = FindParentPlace(sr2.Parent.children.ToList(), sr2.Found.id);
						if (sr3.Parent != null)
						{
							// Depth four. Pickers are set top-down because each assignment fires
							// its handler, which fills the next picker's items; setting picker2
							// first would index into an empty list.
							picker.SelectedIndex = ItemsPlace.FindIndex(x => x.id == (sr.Parent.id));
							picker2.SelectedIndex = Array.FindIndex(sr.Parent.children, x => x.id == (sr2.Parent.id));
							picker3.SelectedIndex = Array.FindIndex(sr2.Parent.children, x => x.id == (sr3.Parent.id));
							picker4.SelectedIndex = Array.FindIndex(sr3.Parent.children, x => x.id == (sr3.Found.id));
						}
						else
						{
							// Depth three example: the choice is
							// ItemsPlace[1].children[0].children[2], so sr.Parent is
							// ItemsPlace[1], sr2.Parent is its children[0], sr3.Parent is null,
							// and the pickers get 1, 0 and 2.
							picker.SelectedIndex = ItemsPlace.FindIndex(x => x.id == (sr.Parent.id));
							picker2.SelectedIndex = Array.FindIndex(sr.Parent.children, x => x.id == (sr2.Parent.id));
							picker3.SelectedIndex = Array.FindIndex(sr2.Parent.children, x => x.id == (sr2.Found.id));
						}
					}
					else
					{
						// Depth two: the choice is a direct child of its top-level ancestor.
						picker.SelectedIndex = ItemsPlace.FindIndex(x => x.id == (sr.Parent.id));
						picker2.SelectedIndex = Array.FindIndex(sr.Parent.children, x => x.id == (sr.Found.id));
					}
				}
				else
				{
					// Depth one: the choice is a root, so only the first picker is set, and its
					// handler shows the next level or the text entry.
					picker.SelectedIndex = ItemsPlace.FindIndex(x => x.id == (sr.Found.id));
				}
			}

			if(item.mediaTypeChoice != null)
			{
				// Same restore for the media type tree in stack1.
				SearchResult sr = FindParentMediaType(ItemsMediaType, item.mediaTypeChoice.id);
				SearchResult sr2 = null;
				SearchResult sr3 = null;
				if (sr.Parent != null)
				{
					sr2 = FindParentMediaType(sr.Parent.children.ToList(), sr.Found.id);
					if (sr2.Parent != null)
					{
						sr3 = FindParentMediaType(sr2.Parent.children.ToList(), sr2.Found.id);
						if (sr3.Parent != null)
						{
							pickerMediaType.SelectedIndex = ItemsMediaType.FindIndex(x => x.id == (sr.Parent.id));
							picker2MediaType.SelectedIndex = Array.FindIndex(sr.Parent.children, x => x.id == (sr2.Parent.id));
							picker3MediaType.SelectedIndex = Array.FindIndex(sr2.Parent.children, x => x.id == (sr3.Parent.id));
							picker4MediaType.SelectedIndex = Array.FindIndex(sr3.Parent.children, x => x.id == (sr3.Found.id));
						}
						else
						{
							pickerMediaType.SelectedIndex = ItemsMediaType.FindIndex(x => x.id == (sr.Parent.id));
							picker2MediaType.SelectedIndex = Array.FindIndex(sr.Parent.children, x => x.id == (sr2.Parent.id));
							picker3MediaType.SelectedIndex = Array.FindIndex(sr2.Parent.children, x => x.id == (sr2.Found.id));
						}
					}
					else
					{
						pickerMediaType.SelectedIndex = ItemsMediaType.FindIndex(x => x.id == (sr.Parent.id));
						picker2MediaType.SelectedIndex = Array.FindIndex(sr.Parent.children, x => x.id == (sr.Found.id));
					}
				}
				else
				{
					pickerMediaType.SelectedIndex = ItemsMediaType.FindIndex(x => x.id == (sr.Found.id));
				}
			}

			if(item.placePartnerChoice != null)
			{
				// Same restore for the partner place tree in stack4.
				SearchResult sr = FindParentPlacePartner(ItemsPlacePartner, item.placePartnerChoice.id);
				SearchResult sr2 = null;
				SearchResult sr3 = null;
				if (sr.Parent != null)
				{
					sr2 = FindParentPlacePartner(sr.Parent.children.ToList(), sr.Found.id);
					if (sr2.Parent != null)
					{
						sr3 = FindParentPlacePartner(sr2.Parent.children.ToList(), sr2.Found.id);
						if (sr3.Parent != null)
						{
							pickerPartnerPlace.SelectedIndex = ItemsPlacePartner.FindIndex(x => x.id == (sr.Parent.id));
							picker2PartnerPlace.SelectedIndex = Array.FindIndex(sr.Parent.children, x => x.id == (sr2.Parent.id));
							picker3PartnerPlace.SelectedIndex = Array.FindIndex(sr2.Parent.children, x => x.id == (sr3.Parent.id));
							picker4PartnerPlace.SelectedIndex = Array.FindIndex(sr3.Parent.children, x => x.id == (sr3.Found.id));
						}
						else
						{
							pickerPartnerPlace.SelectedIndex = ItemsPlacePartner.FindIndex(x => x.id == (sr.Parent.id));
							picker2PartnerPlace.SelectedIndex = Array.FindIndex(sr.Parent.children, x => x.id == (sr2.Parent.id));
							picker3PartnerPlace.SelectedIndex = Array.FindIndex(sr2.Parent.children, x => x.id == (sr2.Found.id));
						}
					}
					else
					{
						pickerPartnerPlace.SelectedIndex = ItemsPlacePartner.FindIndex(x => x.id == (sr.Parent.id));
						picker2PartnerPlace.SelectedIndex = Array.FindIndex(sr.Parent.children, x => x.id == (sr.Found.id));
					}
				}
				else
				{
					pickerPartnerPlace.SelectedIndex = ItemsPlacePartner.FindIndex(x => x.id == (sr.Found.id));
				}
			}

			if(item.communicationPartnerChoice != null)
			{
				// Same restore for the communication partner tree in stack3.
				SearchResult sr = FindParentPartner(ItemsCommunicationPartner, item.communicationPartnerChoice.id);
				SearchResult sr2 = null;
				SearchResult sr3 = null;
				if (sr.Parent != null)
				{
					sr2 = FindParentPartner(sr.Parent.children.ToList(), sr.Found.id);
					if (sr2.Parent != null)
					{
						sr3 = FindParentPartner(sr2.Parent.children.ToList(), sr2.Found.id);
						if (sr3.Parent != null)
						{
							pickerPartner.SelectedIndex = ItemsCommunicationPartner.FindIndex(x => x.id == (sr.Parent.id));
							picker2Partner.SelectedIndex = Array.FindIndex(sr.Parent.children, x => x.id == (sr2.Parent.id));
							picker3Partner.SelectedIndex = Array.FindIndex(sr2.Parent.children, x => x.id == (sr3.Parent.id));
							picker4Partner.SelectedIndex = Array.FindIndex(sr3.Parent.children, x => x.id == (sr3.Found.id));
						}
						else
						{
							pickerPartner.SelectedIndex = ItemsCommunicationPartner.FindIndex(x => x.id == (sr.Parent.id));
							picker2Partner.SelectedIndex = Array.FindIndex(sr.Parent.children, x => x.id == (sr2.Parent.id));
							picker3Partner.SelectedIndex = Array.FindIndex(sr2.Parent.children, x => x.id == (sr2.Found.id));
						}
					}
					else
					{
						pickerPartner.SelectedIndex = ItemsCommunicationPartner.FindIndex(x => x.id == (sr.Parent.id));
						picker2Partner.SelectedIndex = Array.FindIndex(sr.Parent.children, x => x.id == (sr.Found.id));
					}
				}
				else
				{
					pickerPartner.SelectedIndex = ItemsCommunicationPartner.FindIndex(x => x.id == (sr.Found.id));
				}
			}
		}

		async void asyncPop()
		{
			await Navigation.PopAsync();
		}

		async void OnSaveActivated(object sender, EventArgs e)
		{
			item = (TodoItem)BindingContext;

				// The deepest picker with an index holds the chosen node, since a choice at any
				// level resets all levels below it to -1. Example: indices 2, 1, -1, -1 store
				// ItemsMediaType[2].children[1].id. Only the id is copied, into a fresh
				// AppChoiseType, not the tree node itself.
				if (picker4MediaType.SelectedIndex == -1)
				{
					if (picker3MediaType.SelectedIndex == -1)
					{
						if (picker2MediaType.SelectedIndex == -1)
						{
							if (pickerMediaType.SelectedIndex == -1)
							{
								// With no top-level selection the stored choice is cleared.
								item.mediaTypeChoice = null;
							}
							else
							{
								item.mediaTypeChoice = new AppChoiseType() { id = ItemsMediaType.ElementAt(pickerMediaType.SelectedIndex).id };
							}
                        }
						else
						{
							AppChoiseType parentChoice = ItemsMediaType.ElementAt(pickerMediaType.SelectedIndex);
							item.mediaTypeChoice = new AppChoiseType() { id = parentChoice.children[picker2MediaType.SelectedIndex].id };
						}
					}
					else
					{
						AppChoiseType parentChoice = ItemsMediaType.ElementAt(pickerMediaType.SelectedIndex).children[picker2MediaType.SelectedIndex];
						item.mediaTypeChoice = new AppChoiseType() { id = parentChoice.children[picker3MediaType.SelectedIndex].id };
					}
				}
				else
				{
					AppChoiseType parentChoice = ItemsMediaType.ElementAt(pickerMediaType.SelectedIndex).children[picker2MediaType.SelectedIndex].children[picker3MediaType.SelectedIndex];
					item.mediaTypeChoice = new AppChoiseType() { id = parentChoice.children[picker4MediaType.SelectedIndex].id };
				}

				// The text is kept only while its entry is in the stack, which means the chosen
				// leaf allows text. Otherwise any typed text is dropped and null is saved.
				if(stack1.Children.Contains(textFieldMediaType))
				{
					item.mediaTypeText = textFieldMediaType.Text;
				}
				else
				{
					item.mediaTypeText = null;
				}

				// Same deepest-selection rule for the communication partner tree.
				if (picker4Partner.SelectedIndex == -1)
				{
					if (picker3Partner.SelectedIndex == -1)
					{
						if (picker2Partner.SelectedIndex == -1)
						{
							if (pickerPartner.SelectedIndex == -1)
							{
								item.communicationPartnerChoice = null;
							}
							else
							{
								item.communicationPartnerChoice = new AppChoiseType() { id = ItemsCommunicationPartner.ElementAt(pickerPartner.SelectedIndex).id };
							}
						}
						else
						{
							AppChoiseType parentChoice = ItemsCommunicationPartner.ElementAt(pickerPartner.SelectedIndex);
							item.communicationPartnerChoice = new AppChoiseType() { id = parentChoice.children[picker2Partner.SelectedIndex].id };
						}
					}
					else
					{
						AppChoiseType parentChoice = ItemsCommunicationPartner.ElementAt(pickerPartner.SelectedIndex).children[picker2Partner.SelectedIndex];
						item.communicationPartnerChoice = new AppChoiseType() { id = parentChoice.children[picker3Partner.SelectedIndex].id };
					}
				}
				else
				{
					AppChoiseType parentChoice = ItemsCommunicationPartner.ElementAt(pickerPartner.SelectedIndex).children[picker2Partner.SelectedIndex].children[picker3Partner.SelectedIndex];
					item.communicationPartnerChoice = new AppChoiseType() { id = parentChoice.children[picker4Partner.SelectedIndex].id };
				}

			if(stack3.Children.Contains(textFieldPartner))
			{
				item.communicationPartnerText = textFieldPartner.Text;
			}
			else
			{
				item.communicationPartnerText = null;
			}

				// Same deepest-selection rule for the partner place tree.
				if(picker4PartnerPlace.SelectedIndex == -1)
				{
					if(picker3PartnerPlace.SelectedIndex == -1)
					{
						if(picker2PartnerPlace.SelectedIndex == -1)
						{
							if(pickerPartnerPlace.SelectedIndex == -1)
							{
								item.placePartnerChoice = null;
							}
							else
							{
								item.placePartnerChoice = new AppChoiseType() { id = ItemsPlacePartner.ElementAt(pickerPartnerPlace.SelectedIndex).id };
							}
						}
						else
						{
							AppChoiseType parentChoice = ItemsPlacePartner.ElementAt(pickerPartnerPlace.SelectedIndex);
							item.placePartnerChoice = new AppChoiseType() { id = parentChoice.children[picker2PartnerPlace.SelectedIndex].id };
						}
					}
					else
					{
						AppChoiseType parentChoice = ItemsPlacePartner.ElementAt(pickerPartnerPlace.SelectedIndex).children[picker2PartnerPlace.SelectedIndex];
						item.placePartnerChoice = new AppChoiseType() { id = parentChoice.children[picker3PartnerPlace.SelectedIndex].id };
					}
				}
				else
				{
					AppChoiseType parentChoice = ItemsPlacePartner.ElementAt(pickerPartnerPlace.SelectedIndex).children[picker2PartnerPlace.SelectedIndex].children[picker3PartnerPlace.SelectedIndex];
					item.placePartnerChoice = new AppChoiseType() { id = parentChoice.children[picker4PartnerPlace.SelectedIndex].id };
				}

			if (stack4.Children.Contains(textFieldPartnerPlace))
			{
				item.placePartnerText = textFieldPartnerPlace.Text;
			}
			else
			{
				item.placePartnerText = null;
			}

				// Same deepest-selection rule for the place tree.
				if (picker4.SelectedIndex == -1)
				{
					if (picker3.SelectedIndex == -1)
					{
						if (picker2.SelectedIndex == -1)
						{
							if (picker.SelectedIndex == -1)
							{
								item.placeChoice = null;
							}
							else
							{
								item.placeChoice = new AppChoiseType() { id = ItemsPlace.ElementAt(picker.SelectedIndex).id };
							}
						}
						else
						{
							AppChoiseType parentChoice = ItemsPlace.ElementAt(picker.SelectedIndex);
							item.placeChoice = new AppChoiseType() { id = parentChoice.children[picker2.SelectedIndex].id };
						}
					}
					else
					{
						AppChoiseType parentChoice = ItemsPlace.ElementAt(picker.SelectedIndex).children[picker2.SelectedIndex];
						item.placeChoice = new AppChoiseType() { id = parentChoice.children[picker3.SelectedIndex].id };
					}
				}
				else
				{
					AppChoiseType parentChoice = ItemsPlace.ElementAt(picker.SelectedIndex).children[picker2.SelectedIndex].children[picker3.SelectedIndex];
					item.placeChoice = new AppChoiseType() { id = parentChoice.children[picker4.SelectedIndex].id };
				}
				item.placeText = textField.Text;

			// Whether textField is in stack2 decides the final placeText, as for the other trees.
			if (stack2.Children.Contains(textField))
			{
				item.placeText = textField.Text;
			}
			else
			{
				item.placeText = null;
			}

			// The case id comes from Application.Properties["Case"] and is converted to an
			// integer.
			item.@case = new Case { id = Convert.ToInt32(Application.Current.Properties["Case"]) };

			// The remaining fields come straight from the page's controls.
			item.content = content.Text;
			// Each date plus its time of day gives the full moment; for example, a date at
			// midnight plus a 09:30 time gives 09:30 that day.
			item.begin = startDate.Date.Add(startTime.Time);
			item.end = endeDate.Date.Add(endeTime.Time);
			// The page is popped only after the save succeeds; a failed save is told and the page
			// stays open with the user's input.
			if (await App.TodoManager.SaveTaskAsync(item, isNewItem))
			{
				await Navigation.PopAsync();
			}
			else
			{
				await DisplayAlert("Speichern fehlgeschlagen", "", "OK");
			}
		}

		/// <summary>
		/// A new item has nothing stored yet, so delete only closes the page. An existing item is
		/// removed through DeleteTaskAsync, and the page stays open with an alert if that fails.
		/// </summary>
		async void OnDeleteActivated(object sender, EventArgs e)
		{
			if (isNewItem)
			{
				await Navigation.PopAsync();
			}
			else
			{
				var todoItem = (TodoItem)BindingContext;
				if (await App.TodoManager.DeleteTaskAsync(todoItem))
				{
					await Navigation.PopAsync();
				}
				else
				{
					await DisplayAlert("Löschen fehlgeschlagen", "", "OK");
				}
			}
		}

		/// <summary>
		/// Closes the page without calling SaveTaskAsync, so no picker state is written back into
		/// the item.
		/// </summary>
		void OnCancelActivated(object sender, EventArgs e)
		{
			Navigation.PopAsync();
		}
	}
}
