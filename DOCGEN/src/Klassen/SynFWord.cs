/*
 * Fills a Word template that arrives as base64 with values and returns the result as base64.
 * Generate_Word decodes the bytes and lets the library detect the format. For each value it
 * inserts text at a single bookmark, replaces everything between a start and an end bookmark
 * through ReplaceBookmarkContent, or sets a matching form field. When As_Faksimile is "True", a
 * signature image is placed at two specific bookmarks, and the empty paragraphs around each
 * "ZenvoNo" placeholder are removed. The remaining helpers do regex replacement inside bookmarks,
 * tables and content controls, and they walk the document tree.
 */
using Helper;
using Model;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.Licensing;
using System;
using System.Text.RegularExpressions;
using WPARA = Syncfusion.DocIO.DLS.WParagraph;
using WTABLE = Syncfusion.DocIO.DLS.WTable;
using WTCELL = Syncfusion.DocIO.DLS.WTableCell;
using WTROW = Syncfusion.DocIO.DLS.WTableRow;
using WTEXTBODY = Syncfusion.DocIO.DLS.WTextBody;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using DOCGEN;

namespace DOCGEN.Klassen
{
    public class SynFWord
    {
        public string Generate_Word(string base64, clsDocData docdata)
        {

            MemoryStream stream = new MemoryStream(EncodeExtensions.DecodeBase642ByteArray(base64));
           
                // FormatType.Automatic makes the library detect the input format, such as doc or
                // docx, from the bytes.
                WordDocument wordDocument = new WordDocument(stream, Syncfusion.DocIO.FormatType.Automatic);
                // The detected format is kept so the save below writes the document back in the
                // same format it was read in.
                Syncfusion.DocIO.FormatType fType = wordDocument.ActualFormatType;

                // The three conditions below are independent, so one value can take more than one
                // path. For example, TMBeginn "A", TMEnd "" and FieldName "F" both inserts at
                // bookmark A and sets form field F.
                foreach (clsDocValue docvalue in docdata.DocValues)
                {
                    // if first bookmark and no second bookmark
                    if (docvalue.TMBeginn.ToString()!="" && docvalue.TMEnd.ToString()=="")
                    {
                    try
                       {
                        // Each value gets its own navigator, so the position left by one value
                        // does not carry over to the next.
                        BookmarksNavigator bookmarkNavigator = new BookmarksNavigator(wordDocument);

                        // The flag is compared case-sensitively here, so "true" in lower case
                        // takes the plain text insert instead of the image.
                        if ((docvalue.TMBeginn.ToString()=="TGEDKVornameNameLinksB99" || docvalue.TMBeginn.ToString()== "TGEDKVornameNameRechtsB99") && docdata.As_Faksimile=="True")
                            {
                                bookmarkNavigator.MoveToBookmark(docvalue.TMBeginn.ToString());
                                // The inserted paragraph holds a line break, the signature image,
                                // another line break and then the value text, in that order.
                                IWParagraph paraImage = new WParagraph(wordDocument);
                                paraImage.AppendBreak(BreakType.LineBreak);
                                Image image = Image.FromFile(@"x:\docdemo\unterschriften\solnofen1.png");
                                paraImage.AppendPicture(image);
                                image.Dispose();
                                paraImage.AppendBreak(BreakType.LineBreak);
                                paraImage.AppendText(docvalue.Value.ToString());
                                bookmarkNavigator.InsertParagraph(paraImage);

                            }
                            else
                            {
                                // Without the facsimile case, only the value text is inserted at
                                // the bookmark.
                                bookmarkNavigator.MoveToBookmark(docvalue.TMBeginn.ToString());
                                bookmarkNavigator.InsertText(docvalue.Value.ToString());
                            }
                       }
                       catch (Exception ex)
                        {

                        }
                    }
                    // if bookmark and endmark
                    if (docvalue.TMBeginn.ToString() != "" && docvalue.TMEnd.ToString() != "")
                    {
                        try
                        {
                           // Only the text lying between the end of the first bookmark and the
                           // start of the second is replaced; both bookmarks stay in the document.
                           ReplaceBookmarkContent(wordDocument, docvalue.TMBeginn.ToString(), docvalue.TMEnd.ToString(), docvalue.Value.ToString());
                           
                        }
                        catch (Exception ex)
                        {

                        }
                    }

                    // if formfield
                    if (docvalue.FieldName.ToString() != "")
                    {
                        try
                        {
                            // Every section and body is searched. The break below leaves only the
                            // innermost loop, so a field with the same name in another body is
                            // also set.
                            foreach (IWSection section in wordDocument.Sections)
                            {
                                foreach (WTextBody body in section.ChildEntities)
                                {
                                    foreach (WFormField field in body.FormFields)
                                    {
                                        if (field.Name == docvalue.FieldName.ToString())
                                        {
                                            field.Text = docvalue.Value.ToString();
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                }

                // als Faksimile erstellen falls gewünscht
                if (docdata.As_Faksimile == "True")
                {
                    // Every occurrence of the placeholder is handled, ignoring case, whole words
                    // only.
                    TextSelection[] platzhalter = wordDocument.FindAll("ZenvoNo", false, true);
                    // The null-coalescing guard lets a document without the placeholder skip the
                    // loop.
                    foreach (TextSelection auswahl in platzhalter ?? new TextSelection[0])
                    {
                        // The selection is merged into one text range so that its owning paragraph
                        // and body can be found.
                        WTextRange range = auswahl.GetAsOneRange();
                        WTextBody ownerBody = range.OwnerParagraph.OwnerTextBody;
                        // This is the placeholder paragraph's position among its body's children,
                        // which is needed to reach its neighbours.
                        int index = ownerBody.ChildEntities.IndexOf(range.OwnerParagraph);

                        // An empty paragraph directly before the placeholder is removed; the
                        // placeholder's paragraph then moves up by one, and index with it.
                        if (index > 0 && ownerBody.ChildEntities[index - 1] is WParagraph && (ownerBody.ChildEntities[index - 1] as WParagraph).Items.Count == 0)
                        {
                            //Removes the previous paragraph of the placeholder.
                            ownerBody.ChildEntities.RemoveAt(index - 1);
                            index--;
                        }

                        // Worked example: with children [placeholder, empty, empty, text], index
                        // is 0; the loop removes position 1 twice and stops when position 1 holds
                        // the text paragraph. With six empty paragraphs after the placeholder,
                        // four are removed and two remain.
                        if (index + 1 < ownerBody.ChildEntities.Count && ownerBody.ChildEntities[index + 1] is WParagraph && (ownerBody.ChildEntities[index + 1] as WParagraph).Items.Count == 0)
                        {
                            //Removes the next paragraph of the place holder.
                            int durchlauf = 0;
                            // Up to four empty paragraphs directly after the placeholder are removed.
                            while (durchlauf < 4 && index + 1 < ownerBody.ChildEntities.Count && ownerBody.ChildEntities[index + 1] is WParagraph && (ownerBody.ChildEntities[index + 1] as WParagraph).Items.Count == 0)
                            {
                                // da die funktion nicht richt arbeitet muss remove 4 mal ausgeführt weren 
                                try
                                {
                                    ownerBody.ChildEntities.RemoveAt(index + 1);
                                }
                                catch (Exception ex)
                                {
                                }
                                // The counter advances even when RemoveAt throws, so the loop
                                // always ends after at most four passes.
                                durchlauf = durchlauf + 1;
                            }
                        }
                    }
                }

                // now save and close

                MemoryStream outputStream = new MemoryStream();
                // Saving with fType keeps the output format equal to the detected input format.
                wordDocument.Save(outputStream, fType);
                wordDocument.Close();

                //return the base 64 saved word document
                byte[] wordbytes = outputStream.ToArray();
            

            // The base64 string is built from the saved bytes, not from the input stream.
            return Convert.ToBase64String(wordbytes);
        }

        /// <summary>
        /// Does nothing when the name is empty or no bookmark has that name. Otherwise it takes a
        /// copy of the bookmark content, runs the regex replacement over each item, and writes the
        /// changed content back in place of the bookmark content. textToFind is a regex pattern, so
        /// characters such as "." or "(" act as regex syntax.
        /// </summary>
        public static void ReplaceBookmarkText( WordDocument document, string bookmarkName, string textToFind, string textToReplace)
        {
            if (string.IsNullOrEmpty(bookmarkName) || document.Bookmarks.FindByName(bookmarkName) == null)
                return;
            BookmarksNavigator navigator = new BookmarksNavigator(document);
            //Navigates to the desired bookmark.
            navigator.MoveToBookmark(bookmarkName);
            //Gets the content of the bookmark in body part.
            TextBodyPart bodyPart = navigator.GetBookmarkContent();
            //Iterates the body items in bookmark content
            foreach (TextBodyItem item in bodyPart.BodyItems)
            {
                IterateTextBody(item, textToFind, textToReplace);
            }
            //Replaces the bookmark content with the new one.
            navigator.ReplaceBookmarkContent(bodyPart);
        }
        /// <summary>
        /// Paragraphs are rewritten directly. Tables recurse through every cell, and block content
        /// controls recurse through their inner body, so nested tables are reached at any depth.
        /// Any other entity type is left unchanged.
        /// </summary>
        public static void IterateTextBody(TextBodyItem item, string textToFind, string textToReplace)
        {
            switch (item.EntityType)
            {
                case EntityType.Paragraph:
                    WParagraph paragraph = item as WParagraph;
                    //Replaces the text using regular expression in paragraph.
                    paragraph.Replace(new Regex(textToFind), textToReplace);
                    break;
                case EntityType.Table:
                    WTable table = item as WTable;
                    foreach (WTableRow row in table.Rows)
                    {
                        foreach (WTableCell cell in row.Cells)
                        {
                            //Iterates the tableCell items and replaces the text using regular expression.
                            foreach (TextBodyItem textBodyItem in cell.ChildEntities)
                                IterateTextBody(textBodyItem, textToFind, textToReplace);
                        }
                    }
                    break;
                case EntityType.BlockContentControl:
                    WTextBody body = (item as IBlockContentControl).TextBody;
                    foreach (TextBodyItem textBodyItem in body.ChildEntities)
                        IterateTextBody(textBodyItem, textToFind, textToReplace);
                    break;
            }
        }

        /// <summary>
        /// Brackets the gap between two bookmarks with a temporary bookmark that runs from the end
        /// of bookmark1 to the start of bookmark2, replaces its content with the text, and then
        /// removes it. If either name is not found, the lookup result is null and dereferencing it
        /// throws, which Generate_Word catches.
        /// </summary>
        public void ReplaceBookmarkContent(WordDocument document, string bookmark1, string bookmark2, string replacementContent)
        {
            //Creates temporary bookmark name
            string tempBookmarkName = "tempBookmark";
            //Inserts the temporary BookmarkStart at the end of the first bookmark.
            Bookmark firstBookmark = document.Bookmarks.FindByName(bookmark1);
            WParagraph endParagraph = firstBookmark.BookmarkEnd.OwnerParagraph;
            int endBookmarkIndex = endParagraph.Items.IndexOf(firstBookmark.BookmarkEnd);
            BookmarkStart startBookmarkAfter1stBookmark = new BookmarkStart(document, tempBookmarkName);
            // Inserting at the position after the first bookmark's end places the temporary start
            // immediately behind it.
            endParagraph.ChildEntities.Insert(endBookmarkIndex + 1, startBookmarkAfter1stBookmark);
            //Inserts the temporary BookmarkEnd at the start of the second bookmark.
            Bookmark secondBookmark = document.Bookmarks.FindByName(bookmark2);
            WParagraph startParagraph = secondBookmark.BookmarkStart.OwnerParagraph;
            // This index is read after the first insertion, so when both bookmarks share a
            // paragraph, the shift caused by the inserted start is already counted.
            int startBookmarkIndex = startParagraph.Items.IndexOf(secondBookmark.BookmarkStart);
            BookmarkEnd endBookmarkBefore2ndBookmark = new BookmarkEnd(document, tempBookmarkName);
            startParagraph.ChildEntities.Insert(startBookmarkIndex, endBookmarkBefore2ndBookmark);
            //Gets the bookmark navigator to replace the content within the range of created temporary bookmark.
            BookmarksNavigator navigator = new BookmarksNavigator(document);
            navigator.MoveToBookmark(tempBookmarkName);
            navigator.ReplaceBookmarkContent(replacementContent, true);
            //Removes the temporary bookmark .
            Bookmark tempBookmark = document.Bookmarks.FindByName(tempBookmarkName);
            // Removing the temporary bookmark keeps it out of the saved document, while the
            // replaced text stays.
            document.Bookmarks.Remove(tempBookmark);
        }

       

        /// <summary>
        /// iCount walks all body items, while iParaCount counts only the paragraphs that are kept,
        /// so it matches the index in the Paragraphs collection. After a removal, neither counter
        /// moves, because the next item slides into the same slot. Example: [empty, table, "x",
        /// empty] removes paragraph 0, skips the table, keeps "x" as paragraph 0, then removes
        /// paragraph 1.
        /// </summary>
        private void RemoveEmptyParagraph(IWSection curSection)
        {
            int iCount = 0;
            int iParaCount = 0;
            while (iCount < curSection.Body.ChildEntities.Count)
            {
                WTextBody copyBodyItem = curSection.Body;
                BodyItemCollection bodyItems = copyBodyItem.ChildEntities as BodyItemCollection;
                if (bodyItems[iCount].EntityType == EntityType.Paragraph)
                {
                    IWParagraph curEmptyPara = bodyItems[iCount] as IWParagraph;
                    if (curEmptyPara.Items.Count == 0)
                        curSection.Paragraphs.RemoveAt(iParaCount);
                    else
                    {
                        iParaCount++;
                        iCount++;
                    }
                }
                else
                    iCount++;
            }
        }

        /// <summary>
        /// Climbs the Owner chain from the bookmark start and returns the first WSection. It
        /// returns null if the chain ends before a section is found.
        /// </summary>
        private static Entity GetOwnerEntity(BookmarkStart bookmarkStart)
        {
            Entity owner = bookmarkStart.Owner;
            while (!(owner is WSection))
            {
                if (owner == null)
                    return owner;
                owner = owner.Owner;
            }
            return owner;
        }
        /// <summary>
        /// Returns a new Bitmap scaled to the given size. The input image is not changed, and the
        /// caller owns the returned bitmap.
        /// </summary>
        public Image resizeImage(Image imgToResize, Size size)
        {
            return new Bitmap(imgToResize, size);
        }

       

        /// <summary>
        /// Replaces every &lt;&lt;...&gt;&gt; match in each cell paragraph with the given selection
        /// and recurses into nested tables. The pattern is greedy, so "&lt;&lt;a&gt;&gt; and
        /// &lt;&lt;b&gt;&gt;" in one paragraph matches as a single span from the first &lt;&lt; to
        /// the last &gt;&gt;.
        /// </summary>
        private static void FindAndReplaceInTable(WTable table, TextSelection textSelection)
        {
            foreach (WTableRow row in table.Rows)
            {
                foreach (WTableCell cell in row.Cells)
                {
                    foreach (Entity entity in cell.ChildEntities)
                    {
                        if (entity.EntityType == EntityType.Paragraph)
                        {
                            //Find Text From Paragraph  
                            WParagraph paragraph = entity as WParagraph;
                            paragraph.Replace(new Regex(@"<<(.*)>>"), textSelection);
                        }
                        else if (entity.EntityType == EntityType.Table)
                        {
                            //Find Text From Nested Table  
                            FindAndReplaceInTable(entity as WTable, textSelection);
                        }
                    }
                }
            }
        }

        

    }
}
