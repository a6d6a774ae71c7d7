<?xml version="1.0"?>
<resources>
  <images count="0" path="images" />
  <icons count="0" />
  <fonts count="0" path="fonts" />
  <sounds count="0" path="sounds" />
  <texts count="0" path="texts" />
  <strings count="0" />
</resources>