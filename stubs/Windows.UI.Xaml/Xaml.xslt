<?xml version="1.0"?>
<!-- Stand-in for UWP's XAML compiler: a page's fields of its named elements and InitializeComponent. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml">
  <xsl:output method="text" />
  <xsl:template match="/*">
    <xsl:variable name="class" select="substring-after(@x:Class, '.')" />
#pragma warning disable 0649
namespace <xsl:value-of select="substring-before(@x:Class, '.')" />
{
    partial class <xsl:value-of select="$class" />
    {
<xsl:for-each select="*//*[@x:Name]">        private global::Windows.UI.Xaml.Controls.<xsl:value-of select="concat(local-name(), ' ', @x:Name)" />;
</xsl:for-each>
        private void InitializeComponent()
        {
            global::Windows.UI.Xaml.Application.LoadComponent(this, new global::System.Uri("ms-appx:///<xsl:value-of select="$class" />.xaml"));
        }
    }
}
</xsl:template>
</xsl:stylesheet>
